using Brameren;
using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// Start: Startup, the MetaGame object and the services it is wired to. The services are children
		/// of the MetaGame object, which keeps itself across scene loads; the user dataset is a root
		/// because MetaGame keeps it too.
		/// </summary>
		static void Start()
		{
			new GameObject("Startup").AddComponent<Startup>();

			var go = new GameObject("MetaGame");
			var meta = go.AddComponent<MetaGame>();
			var player = go.AddComponent<PlayerProfile>();
			go.AddComponent<MetaAnalytics>();
			go.AddComponent<MetaTutorial>();

			meta.messenger = Child(go, "ServerMessenger").AddComponent<ServerMessenger>();
			meta.userData = Data(new GameObject("UserData"), "user", meta.messenger);
			meta.tuningData = Data(Child(go, "TuningData"), "tuning", meta.messenger);
			meta.houseAdsData = Data(Child(go, "HouseAdsData"), "houseads", meta.messenger);
			player.meta = meta;
			player.userData = meta.userData;

			meta.iap = Child(go, "IAP").AddComponent<IAP>();
			meta.iap.userData = meta.userData;
			meta.facebook = Child(go, "FacebookHelper").AddComponent<FacebookHelper>();
			Child(go, "TimeHelper").AddComponent<TimeHelper>();
			Child(go, "Analytics").AddComponent<Analytics>().messenger = meta.messenger;

			new GameObject("Pucks").AddComponent<AssetsHolder>().sprites = PuckSprites();

			// The mixer, with the channels the game settings set, and the music player it hands the UI music to.
			var mixer = new GameObject("Mixer").AddComponent<Mixer>();
			mixer.uiMusicTag = "UIMusic";
			mixer.minigameMusicTag = "MinigameMusic";
			mixer.channels = System.Array.ConvertAll(new[] { "UIMusic", "UIJingle", "UIEffects", "MinigameMusic", "MinigameJingle", "MinigameEffects", "Commentary" },
				tag => new Mixer.Channel { tag = tag });
			var music = new GameObject("MusicManager");
			music.AddComponent<AudioSource>();
			Add(music, "MusicManager");
		}

		/// <summary>Puck sprites are indexed by wrestler id: a blank one for every id up to the largest in the wrestlers table.</summary>
		static Sprite[] PuckSprites()
		{
			int count = 0, id;
			var csv = CSVReader.LoadFromFile("wrestlers", null);
			while (csv.NextLine())
				if (csv.Get("id", out id, 0))
					count = System.Math.Max(count, id + 1);
			var sprites = new Sprite[count];
			for (int i = 0; i < count; i++)
				sprites[i] = new Sprite();
			return sprites;
		}

		static Dataset Data(GameObject go, string model, ServerMessenger messenger)
		{
			var ds = go.AddComponent<Dataset>();
			ds.model = model;
			ds.messenger = messenger;
			return ds;
		}
	}
}
