/*
 * Defines a reflection-driven debug settings panel and the settings it edits and saves.
 * DebugSettingAttribute is the base for field attributes that build a labelled UI row and can name
 * a handler, which OnChange finds by name and invokes on the settings object. DebugSettings tags
 * its public fields with Toggle and FloatSlider attributes, and their last string argument names
 * such a handler. The save file holds one name=value line per serialized public field. The
 * constructor reads that file if it exists; otherwise it seeds some defaults from MetaGame.meta,
 * either immediately or once the meta signals ready.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;

public abstract class DebugSettingAttribute : Attribute
{
	protected string label;
	protected string explanation;
	protected string onChange;
	
	/// <summary>
	/// Each attribute kind implements this. The five-argument overload below does the shared label
	/// and explanation setup from a named Resources prefab.
	/// </summary>
	public abstract GameObject AddUI( RectTransform addTo, object obj, FieldInfo field, Action<string> onExplain );
	
	public DebugSettingAttribute( string label, string explanation = null, string onChange = null )
	{
		this.label = label;
		this.explanation = explanation;
		this.onChange = onChange;
	}
	
	public virtual GameObject AddUI( string panelPrefabName, RectTransform addTo, object obj, FieldInfo field, Action<string> onExplain )
	{
		// The prefab is loaded by name from a Resources folder and instantiated. It is then
		// parented with worldPositionStays false, so it takes addTo's layout instead of keeping
		// its world placement.
		GameObject panelPrefab = ( GameObject ) Resources.Load( panelPrefabName );
		GameObject panel = GameObject.Instantiate( panelPrefab ) as GameObject;
		RectTransform rTransform = panel.GetComponent<RectTransform>();
		rTransform.SetParent( addTo, false );
		
		// The label gets a trailing colon, so a field labelled Drag shows as "Drag:".
		Child<UnityEngine.UI.Text>( panel, "Label" ).text = label + ":";
		
		var explicable = panel.GetComponent<Explicable>();
		// A panel without an Explicable component skips this block. If it has one but no
		// explanation is given, the ExplanationButton is hidden instead of a callback being wired.
		if( explicable )
		{
			if( explanation != null )
			{
				explicable.onExplain = onExplain;
				explicable.explanation = explanation;
			}
			else
			{
				Child<UnityEngine.UI.Button>( panel, "ExplanationButton" ).gameObject.SetActive( false );
			}
		}
		
		return panel;
	}
	
	protected void OnChange( object target )
	{
		if( onChange != null )
		{
			// The handler is looked up by name among the public and non-public instance methods of
			// the target's runtime type and invoked with no arguments, so it must take no
			// parameters; private handlers such as AerialRadiusChanged qualify. A name that
			// matches nothing is logged rather than thrown.
			var method = target.GetType().GetMethod( onChange, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
			if( method != null )
			{
				method.Invoke( target, new object[0] );
			}
			else
			{
				Debug.LogErrorf( "({0}): Method not found method={1}", this, onChange );
			}
		}
	}
	
	protected T Child<T>( GameObject panel, string name ) where T: MonoBehaviour
	{
		return GameObjectUtils.FindRecursively( panel.transform, name ).GetComponent<T>();
	}
}

[Serializable]
public class DebugSettings : SingletonClass<DebugSettings>
{
    // - Booleans -
    [Toggle("Show Damage Numbers", "If set, damage numbers will be shown" )]
    public bool showDamageNumbers = true;

	[Toggle("Record all moves", "Should the PvP tech be used to record all moves? When on, last move can be replayed using Ctrl-Space in editor." )]
	public bool recordAllMoves = false;

	[Toggle("No callouts", "If set, no speech bubble callouts will be shown" )]
	public bool noCallouts = false;

	[Toggle("Debug Tutorial", "If set, tutorial blockers will be shown" )]
	public bool debugTutorial = false;
	
	[Toggle("FPS Counter", "If set, the FPS counter will be shown (this also impacts performance).", "FPSCounterChanged" )]
	public bool fpsCounter = false;
	
	[Toggle("Auto Play", "If set, Player moves will be taken automatically." )]
	public bool autoPlay = false;

	[Toggle("Debug AI Health", "If set, the AI's health bar will reflect the combined health of the wrestlers in the round; normally it should reflect only the boss's health. Changing this setting will not take effect until the next round.")]
	public bool debugAIHealth = false;
	
	[ Toggle( "Reverse Arrow" ) ] 
	public bool reverseArrow = false;

	[Toggle("Active in corner", "Can the active wrestler go to the corner for an aerial?")]
	public bool allowActiveInCorner = false;

	[Toggle("AI in corner", "Can an AI wrestler go to the corner for an aerial?")]
	public bool allowAIInCorner = false;	

	// - Floats -
	[FloatSlider("Standard Time Rate", 0.3f, 20.0f, "How fast time flows (1 == normal speed)." )]
	public float standardTimeRate = 1f;
	
    /// <summary>
    /// This initializer, like those of several other sliders, is replaced by a MetaGame.meta value
    /// in SetDefaultsFromMeta unless the settings were loaded from file.
    /// </summary>
    [FloatSlider( "AI Charge Multiplier", 0.0f, 5.0f, "Multiplier for AI's charge compared to the player's (which is specified in the design data).")]
    public float chargeAiMultiplier = 0.6f;

	[FloatSlider("Aerial Radius", 0f, 200f, "Radius of the circle that triggers wrestlers to go to corner for aerial attacks.", "AerialRadiusChanged")]
	public float aerialRadius = 100;

	[FloatSlider("Damage AoE multiplier", 0f, 10f, "Damage for all AoE attacks will be multiplied by this factor.")]
	public float damageAoEMultiplier = 0.75f;
	
	[FloatSlider("AI Damage Multiplier", 0.0f, 10.0f, "Damage for all attack by an AI (other than a boss) will be multiplied by this factor.")]
	public float damageAiMultiplier = 0.6f;

	[FloatSlider("Boss Damage Multiplier", 0.0f, 10.0f, "Damage for all attack by an AI boss will be multiplied by this factor (and *not* by AI Damage Multiplier).")]
	public float damageBossMultiplier = 1.5f;

	[FloatSlider("AI HP Multiplier", 0.0f, 10.0f, "Damage for all attacks by a (non-boss) AI will be multiplied by this factor.")]
	public float hpAiMultiplier = 1.6f;

	[FloatSlider("Boss HP Multiplier", 0.0f, 10.0f, "Damage for all attack by a boss AI will be multiplied by this factor.")]
	public float hpBossMultiplier = 1.6f;

	[FloatSlider("Drag", 0f, 10f, "Controls how quick a wrestler will slow down when drag is not disabled. Drag is disabled when the active wrestler starts his go until his energy runs out of he reaches a low enoug speed.", "DragChanged")]
	public float drag = 5.5f;
		
	[FloatSlider("Initial Speed", 0f, 1f, "Controls the initial speed of the wrestler when flung")]
	public float initialSpeed = 0.15f;
	
	[FloatSlider("Player Energy", 0f, 3f, "Controls (for player wrestlers) how long drag can be disabled at the start of the go (and thus how long a turn is likely to last). This factor is applied on top of the wrestlers individual energy factor")]
	public float constitutionMultiplier = 0.6f;

	[FloatSlider("AI Energy", 0f, 3f, "Controls (for AI wrestlers) how long drag can be disabled at the start of the go (and thus how long a turn is likely to last). This factor is applied on top of the wrestlers individual energy factor")]
	public float constitutionAiMultiplier = 0.2f; 
	
	[FloatSlider("MinSpeed", 0f, 3f, "Normally drag is turned back on when your energy runs out. However, it may be turned back on early if your speed falls below a certain level (to avoid waiting seconds for the wrestler to crawl around the screen); this affects that speed level.")]
	public float minSpeed = 1f;

	[FloatSlider("Bounciness", 0f, 2f, "Controls the bounciness of the wrestlers. It's worth noting that 2d collisions always seem to use the max bounciness of the two things colliding, so collisions with the ropes (which have a bounciness of 1) are not affected by this.", "BouncinessChanged" )]
	public float bounciness = 0.5f;

	[FloatSlider("Mass Reduction Factor", 0f, 1f, "When active, wrestlers mass will be reduced by this factor. This is mainly intended to ensure the wrestler will bounce away from the collidee, not go 'through' it (which looks especially odd if 'Maintain Speed' is set).")]
	public float massReductionFactor = 0.25f;
    
	[Toggle("Maintain Speed", "If set, the active wrestler will maintain the same speed throughout the active portion of their turn (until their drag is restored). Collisions with enemies and walls will not slow them down.")]
	public bool maintainSpeed = true;
	
	/// <summary>
	/// This is the single material that FixMaterial shares across all wrestler colliders. It is
	/// private and NonSerialized, so Save and Load never touch it.
	/// </summary>
	[NonSerialized]
	PhysicsMaterial2D madeMaterial;

    public DebugSettings()
    {
		// If debug creation and meta resolution happen at the same time, use just arbitrarily decided debug values.
		// Otherwise, use meta values for defaults.
		bool fromDefaults = false;
		// When a save file exists, its contents replace the singleton instance via Load.
		// fromDefaults is set true only after Load succeeds; a failed load, such as a bad value or
		// a missing field, is logged and falls through to the meta path.
		if( File.Exists( SaveFileName ) )
		{
			try
			{
				instance = DebugSettings.Load( SaveFileName );
				fromDefaults = true;
			}
			catch( Exception e )
			{
				Debug.LogErrorf( "Failure while trying to load debug settings (will use defaults): {0}", e );
			}
		}
		if( !fromDefaults )
		{
			if( MetaGame.meta )
			{
				SetDefaultsFromMeta();
			}
			else
			{
				// Until MetaGame.onReady fires SetDefaultsFromMeta, the field initializer values
				// stay in effect.
				MetaGame.onReady += SetDefaultsFromMeta;
			}
		}
    }

	/// <summary>
	/// Only these nine fields take meta values. Toggles, drag, speeds, bounciness, mass reduction
	/// and the time rate keep their initializers.
	/// </summary>
	private void SetDefaultsFromMeta()
	{
		aerialRadius = MetaGame.meta.aerialRadius;
		damageAoEMultiplier = MetaGame.meta.damageAoEMultiplier;
		damageAiMultiplier = MetaGame.meta.damageAiMultiplier;
		damageBossMultiplier = MetaGame.meta.damageBossMultiplier;
		hpAiMultiplier = MetaGame.meta.hpAiMultiplier;
		hpBossMultiplier = MetaGame.meta.hpBossMultiplier;

		constitutionMultiplier = MetaGame.meta.constitutionMultiplier;
		constitutionAiMultiplier = MetaGame.meta.constitutionAiMultiplier;

		chargeAiMultiplier = MetaGame.meta.chargeAiMultiplier;
	}

	void AerialRadiusChanged()
	{
		// Pushes the new radius to every CornerBumper found.
		GameObjectUtils.All<CornerBumper>().Each( ( CornerBumper c ) => c.SetRadius( aerialRadius ) );
	}
	void BouncinessChanged()
	{
		// All wrestlers share one material, so its new bounciness reaches every collider already
		// switched over. Calling FixMaterial on each wrestler also moves any collider still on its
		// own material onto the shared one.
		GameObjectUtils.All<Wrestler>().Each( ( Wrestler w ) =>
		{
			FixMaterial( w );
		} );
	}
	void DragChanged(){
		GameObjectUtils.All<Wrestler>().Each( ( Wrestler w ) =>
		                              {
			w.rigidbody.drag = drag;
		} );
	}
	
	public void FixMaterial( Wrestler w )
	{
		var colliders = w.GetComponentsInChildren<Collider2D>();
		foreach(var c in colliders)
		{
			// The shared material is created lazily from the first collider seen and copies that
			// collider's friction. Its bounciness starts at -1, outside the slider's 0..2 range,
			// so the check below always writes the real value the first time.
			if( madeMaterial == null )
			{
				PhysicsMaterial2D oldMaterial = c.sharedMaterial;
				madeMaterial = new PhysicsMaterial2D( "wrestlerMade" );
				madeMaterial.bounciness = -1f;
				madeMaterial.friction = oldMaterial.friction;
			}
		
			c.enabled = false;
			if( madeMaterial.bounciness != bounciness )
			{
				madeMaterial.bounciness = bounciness;
			}
			c.sharedMaterial = madeMaterial;
			c.enabled = true;
		}
	}
	
	static string SaveFileName
	{
		// The file lives in Unity's per-user writable folder, for example
		// persistentDataPath/settings.gd.
		get { return Application.persistentDataPath + "/settings.gd"; }
	}
	
	/// Reset these settings, either in memory, or to what's saved on disk.
	public void RestoreDefaults()
	{
		// Can't have our current instance load from disk (so we can start from defaults),
		// so move current saved debug settings away...
		bool moved = File.Exists( SaveFileName );
		// The save file is moved to settings.gd.bak so that any DebugSettings constructed
		// meanwhile finds no file and falls back to meta or initializer defaults. It is moved back
		// afterwards, so the disk copy stays unchanged and only the in-memory values reset. If a
		// .bak file already exists, File.Move throws and nothing is reset.
		if( moved )
		{
			File.Move( SaveFileName, SaveFileName + ".bak" );
		}

		// Force constructor to construct new default DebugSettings ...
		instance = null;
		DebugSettings fromDefaults = instance;

		// Move settings (if any) back ...
		if( moved )
		{
			File.Move( SaveFileName + ".bak", SaveFileName );
		}
	}

	public void Save()
	{
		Save( SaveFileName );
	}
	
	public void Save( string fileName )
	{
		var lines = new List<string>();
		// Writes one name=value line per public instance field not marked NonSerialized, e.g.
		// drag=5.5 or maintainSpeed=True. The invariant culture keeps the decimal separator a dot
		// regardless of the device locale.
		foreach( FieldInfo field in typeof( DebugSettings ).GetFields( BindingFlags.Instance | BindingFlags.Public ) )
		{
			if( field.IsNotSerialized ) continue;
			lines.Add( field.Name + "=" + Convert.ToString( field.GetValue( this ), CultureInfo.InvariantCulture ) );
		}
		File.WriteAllLines( fileName, lines.ToArray() );
	}
	
	public static void Delete()
	{
		if( File.Exists( SaveFileName ) )
		{
			File.Delete( SaveFileName );
		}
	}
	
	public static DebugSettings Load( string fileName )
	{
		// Created without running the constructor, which would load this file again
		DebugSettings ds = (DebugSettings)FormatterServices.GetUninitializedObject( typeof( DebugSettings ) );
		var readFields = new HashSet<string>();
		foreach( string line in File.ReadAllLines( fileName ) )
		{
			// Lines without '=' are ignored. The name is everything before the first '=' and the
			// value everything after it. Unknown names and NonSerialized fields are skipped, and
			// an unconvertible value throws out of Load.
			int separator = line.IndexOf( '=' );
			if( separator < 0 ) continue;
			FieldInfo field = typeof( DebugSettings ).GetField( line.Substring( 0, separator ), BindingFlags.Instance | BindingFlags.Public );
			if( field == null || field.IsNotSerialized ) continue;
			field.SetValue( ds, Convert.ChangeType( line.Substring( separator + 1 ), field.FieldType, CultureInfo.InvariantCulture ) );
			readFields.Add( field.Name );
		}
		// Because the object skipped its constructor and initializers, any field absent from the
		// file would be left zero or false. A missing field therefore fails the whole load with
		// FormatException, which the constructor catches before falling back to defaults.
		foreach( FieldInfo field in typeof( DebugSettings ).GetFields( BindingFlags.Instance | BindingFlags.Public ) )
		{
			if( !field.IsNotSerialized && !readFields.Contains( field.Name ) )
			{
				throw new FormatException( "Missing debug setting: " + field.Name );
			}
		}
		
		return ds;
	}
	
	public void FPSCounterChanged()
	{
		// The HUDFPS component is added to the meta object the first time and afterwards only
		// enabled or disabled to match fpsCounter.
		if( !MetaGame.meta.GetComponent<HUDFPS>() )
		{
			MetaGame.meta.gameObject.AddComponent<HUDFPS>();
		}
		MetaGame.meta.GetComponent<HUDFPS>().enabled = fpsCounter;
	}
	
	/// <summary>
	/// True exactly when the time rate is 30, the value DebugButton's simulate toggle sets while
	/// auto-play is on.
	/// </summary>
	public bool HighSpeed { get { return instance.standardTimeRate == 30f; } }
}
