/*
 * Holds one wrestler's static definition, loaded from a CSV row, plus static lookups over the
 * MetaGame.meta.wrestlers table. Load parses each column, resolves the comma-separated ability
 * ids, replaces missing or prefab-less abilities with seeded random picks and collects spot
 * abilities, then warns about incompatible ability pairs. The finders scan the table in its
 * enumeration order and return the first match, and Stats derives level-scaled stats from a
 * definition. The numeric id also names the wrestler's card image and indexes its puck sprite.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using Brameren;
using Brameren.Localization;
using static MetaGame;
using xpUtil;

public class WrestlerDef : MetaDef, IWrestlerStats
{
	public const	int				MAX_TIER		= 5;

	public			string			id				;
	public			string			type			;
	public			string			character		;
	public			string			nameEn			;
	public			string			set				;
	public			int				tier			;
	public			int				maxTier			;
	public			string			levelingCurve	;
	public			WrestlerRole	role			;
	public			WrestlerAlignment	originalAlignment;
	public			WrestlerDef		nextHeel		;
	public			WrestlerDef		nextFace		;
	public			WrestlerDef		nextNeutral		;
	public			int				maxLevel		;
	public			int				statsPoints		;
	public			float			playerSize		;
	public			float			bossSize		;
	public			int				baseFusionCost	;		// A base fusion cost is the cost required to fuse that card to a level-1 team
	public			int				baseFusionXp	;		// A base fusion XP bonus is the XP bonus required to fuse that card to a level-1 team
	public			int				salePrice		;
	public			string			tag				;		// Used to group together sets of wrestler for menus
	public			int				infoAge			;
	public			string			infoFrom		;
	public			string			infoHeight		;
	public			int				infoWeight		;
	public			string			infoGender		;
	public			string			infoBackground	;
	public			string			artStatus		;
	public			string			artists			;
	public			float			bodyScale		;
	public			float			BodyOffset		;			// Offset body collision point

	public			AbilityDef[]			abilities = null;
	public	bool[]							isReplacementAbility;
	public	List<SpotAbility>	spotAbilities;
	
	/// <summary>
	/// Base stats are set only by Load; Stats.ForWrestlerLevel scales hp, attack and speed by
	/// level.
	/// </summary>
	public	int				hp					{ get; private set; }
	public	int				hpUnboosted			{ get { return hp; } }
	public	int				attack				{ get; private set; }
	public	float			constitution		{ get; private set; }
	public	int				chargeTime			{ get; private set; }
	public	int				speed				{ get; private set; }
	public	int				weight				{ get; private set; }

	/// <summary>
	/// Returns the player size only; bossSize isn't read here.
	/// </summary>
	public	float			size				{ get { return playerSize; } }				// player size

	public	float			countDownMult		{ get { return 1.0f; } }					// Not yet supported, countdown multiplier

	// DEBUG
	public override string ToString ()
	{
		return string.Format ("[WrestlerDef: id={0}, type={1}, character={2}, nameEn={3}, tier={4}, levelingCurve={5}, maxLevel={6}, hp={7}, attack={8}, constitution={9}, chargeTime={10}, speed={11}, weight={12}, baseFusionCost={13}, baseFusionXp={14}, salePrice={15}, tag={16}, set={17}]", id, type, character, nameEn, tier, levelingCurve, maxLevel, hp, attack, constitution, chargeTime, speed, weight, baseFusionCost, baseFusionXp, salePrice, tag, set);
	}
	public override void Load (CSVReader csv)
	{
		id				= csv.Get ("id", string.Empty);

		int val;
		// GetSprite formats the id as three digits, so id 7 loads card_007; ids that aren't
		// numeric or are 1000 or more don't fit that scheme.
		if (!int.TryParse (id, out val) || val >= 1000)
			Debug.LogWarningf ("Non-numeric wrestler id, or id is too high; image naming scheme won't cope! id={0}", id);


		type			= csv.Get ("type", string.Empty);
		character		= csv.Get ("character", string.Empty);
		nameEn			= csv.Get ("wrestleren", string.Empty);
		set             = csv.Get ("set", string.Empty);
		// Numeric columns are parsed with string.Empty as the fallback, and an empty string makes
		// int.Parse or float.Parse throw a FormatException, which stops loading this row.
		tier			= int.Parse (csv.Get ("tier", string.Empty));
		maxTier			= int.Parse (csv.Get ("maxtier", string.Empty));
		levelingCurve	= csv.Get ("levelingcurve", string.Empty);
		// Enum.Parse is case-sensitive and throws on a value that isn't a member name or number.
		role			= (WrestlerRole)Enum.Parse (typeof (WrestlerRole), csv.Get ("role", string.Empty));
		originalAlignment= (WrestlerAlignment)Enum.Parse (typeof (WrestlerAlignment), csv.Get ("alignment", string.Empty));
		maxLevel		= int.Parse (csv.Get ("maxlvl", string.Empty));
		statsPoints		= int.Parse (csv.Get ("statspoints", string.Empty));
		hp				= int.Parse (csv.Get ("hp", string.Empty));
		attack			= int.Parse (csv.Get ("atk", string.Empty));
		constitution	= float.Parse (csv.Get ("con", string.Empty));
		chargeTime		= int.Parse (csv.Get ("chrg", string.Empty));
		speed			= int.Parse (csv.Get ("spd", string.Empty));
		weight			= int.Parse (csv.Get ("wgt", string.Empty));
		playerSize		= float.Parse (csv.Get ("playersize", string.Empty));
		bossSize		= float.Parse (csv.Get ("bosssize", string.Empty));
		baseFusionCost	= int.Parse (csv.Get ("basefusioncost", string.Empty));
		baseFusionXp	= int.Parse (csv.Get ("basefusionxp", string.Empty));
		salePrice		= int.Parse (csv.Get ("saleprice", string.Empty));
		tag				= csv.Get ("tag", string.Empty);
		infoAge			= int.Parse (csv.Get ("infoage", "69"));	// default value for messed up CSV parsing bug
		infoFrom		= csv.Get ("infofrom", string.Empty);
		infoHeight		= csv.Get ("infoheight", string.Empty);
		// Turns an escaped quote (a backslash followed by a quote) into a plain quote.
		infoHeight		= infoHeight.Replace ("\\\"", "\"");
		infoWeight		= int.Parse (csv.Get ("infoweight", "69"));		// default value for messed up CSV parsing bug
		infoGender		= csv.Get ("infogender", "M");					// default value for messed up CSV parsing bug
		infoBackground	= csv.Get ("infobackground", string.Empty);
		// Turns the two-character sequence backslash-n into a real line break.
		infoBackground	= infoBackground.Replace ("\\n", "\n");
		artStatus		= csv.Get ("artstatus", string.Empty);
		artists			= csv.Get ("artists", string.Empty); 
		bodyScale		= float.Parse (csv.Get ("bodyscale", "2"));
		BodyOffset		= float.Parse (csv.Get ("bodyoffset", "0"));	// default value for messed up CSV parsing bug

		string			abilString = csv.Get ("abilities", string.Empty);
		
		// Created even when no abilities are listed, so callers can iterate it without a null
		// check.
		spotAbilities = new List<SpotAbility>();

		bool countdownAbilityFound = false;
		if (!string.IsNullOrEmpty (abilString))
		{
			string[]	abilSplit = abilString.Split (',');
			// An unknown id leaves a null entry in its slot, which the second pass then replaces.
			abilities			= new AbilityDef[abilSplit.Length];
			isReplacementAbility= new bool[abilSplit.Length];
			for (int i=0; i<abilSplit.Length; ++i)
			{
				abilities[i] = AbilityDef.FindById (abilSplit[i].Trim ());
				if (abilities[i] == null)
				{
					Debug.LogErrorf ("WrestlerDef: ability not found {0}", abilSplit[i].Trim ());
					continue;
				} 

				// Fast out for countdown abilities
				if (abilities[i].abilityPrefab && abilities[i].abilityPrefab.IsCountdownAbility ())
				{
					if (countdownAbilityFound)
					{
						Debug.LogErrorf ("WrestlerDef: ability {0} is 2nd countdown for wrestler {1}", abilSplit[i].Trim (), this.id);
					}
					countdownAbilityFound = true;
					continue;
				}
			}

			// replace any not-implemented abilities
			for (int i =0; i < abilSplit.Length; ++i)
			{
				// Unknown ids and abilities without a prefab are replaced. The random generator is
				// seeded from the id's hash so the choice depends only on that hash, and the
				// earlier seed is restored afterward so other random sequences carry on
				// unaffected.
				if (abilities[i] == null || !abilities[i].abilityPrefab)
				{
					int previousSeed = UnityEngine.Random.seed;
					UnityEngine.Random.seed = this.id.GetHashCode ();
					// The pick is told whether a countdown ability is already present and is given
					// the array being filled.
					abilities[i] = AbilityDef.GetRandomImplementedAbility (countdownAbilityFound, abilities);
					UnityEngine.Random.seed = previousSeed;
					if (abilities[i].abilityPrefab.IsCountdownAbility ())
					{
						countdownAbilityFound = true;
					}
					this.isReplacementAbility[i] = true;
				}
				// Entries whose prefab carries a SpotAbility component are also collected into
				// spotAbilities.
				var		spotAbility = abilities[i].abilityPrefab.GetComponent<SpotAbility> ();
				if (spotAbility)
					spotAbilities.Add (spotAbility);
			}

		}
		else
		{
			// With no abilities listed, abilities is empty and isReplacementAbility stays null;
			// IsReplacementForUnimplemented still returns false because its loop never runs.
			abilities = new AbilityDef[0];
		}
		// Incompatible pairs only log a warning, and loading continues.
		CheckForIncompatibleAbilities (AbilityType.Slingshot, AbilityType.Boost);
		CheckForIncompatibleAbilities (AbilityType.Slingshot, AbilityType.AerialIncMulti);
	}
	private void CheckForIncompatibleAbilities (AbilityType t1, AbilityType t2)
	{
		if (this.FindAbilityByType (t1) != null
		    && this.FindAbilityByType (t2) != null)
		{
			Debug.LogWarningf ("WrestlerDef: ability {0} and {1} are not compatible (found on wrestler {2} - {3})", t1, t2, this.id, this.nameEn);
		}
	}

	/// <summary>
	/// Returns the flag for the first matching slot, or false when the ability isn't on this
	/// wrestler.
	/// </summary>
	public bool	IsReplacementForUnimplemented (AbilityDef ability)
	{
		for (int i=0; i<abilities.Length; ++i)
		{
			if (abilities[i] == ability)
				return isReplacementAbility[i];
		}
		return false;
	}

	public static WrestlerDef	FindByAbility (AbilityDef ability, System.Func<WrestlerDef, bool> predicate = null)
	{
		// Returns the first wrestler, in dictionary enumeration order, whose abilities include the
		// given one and that passes the optional predicate; returns null if none does.
		foreach (var kvp in meta.wrestlers)
		{
			if (ArrayEx.Find (kvp.Value.abilities, a => a == ability) != null)
			{
				if (predicate == null || predicate (kvp.Value))
					return kvp.Value;
			}
		}
		return null;
	}
	public static WrestlerDef	FindById (string id)
	{
		WrestlerDef	output = null;
		// Unknown ids log an error and return null rather than throwing.
		meta.wrestlers.TryGetValue (id, out output);
		if (output == null)
			Debug.LogError ("WrestlerDef: invalid wrestler ID = " + id);
		return output;
	}
	public static WrestlerDef	FindByCharacter (string character, int tier)
	{
		// Returns the first match in dictionary enumeration order; when several alignments share a
		// tier, the overload below narrows the match by alignment.
		foreach (var d in meta.wrestlers)
		{
			if (d.Value.character == character && d.Value.tier == tier)
				return d.Value;
		}
		return null;
	}
	public static WrestlerDef	FindByCharacter (string character, int tier, WrestlerAlignment alignment)
	{
		foreach (var d in meta.wrestlers)
		{
			if (d.Value.character == character && d.Value.tier == tier && d.Value.originalAlignment == alignment)
				return d.Value;
		}
		return null;
	}
	public static WrestlerDef	GetRandomByTier (int tier)
	{
		List<WrestlerDef>	defs = new List<WrestlerDef> ();
		foreach (var kvp in meta.wrestlers)
		{
			if (kvp.Value.tier == tier)
				defs.Add (kvp.Value);
		}
		// Random.Range with int bounds excludes the upper bound, so every index from 0 to Count-1
		// can be picked; callers need at least one wrestler of the tier, because an empty list
		// makes the index throw.
		return defs[UnityEngine.Random.Range (0, defs.Count)];
	}

	//
	// Properties
	//

	public	string	country		{ get { var from = infoFrom.Split (',');
										// Uses the part after the first comma when there is one,
										// so "Springfield, U.S.A." gives " U.S.A." with its
										// leading space; without a comma the whole string is used,
										// and parts after a second comma are ignored.
										var ret = from.Length < 2 ? from[0] : from[1];
										return ret;
							  } }
	/// <summary>
	/// Strips dots and spaces and lowercases the country, so " U.S.A." becomes "usa".
	/// </summary>
	public	string	flag		{ get { var ret = country.Replace (".", string.Empty).Replace (" ", string.Empty).ToLower ();
										return ret;
							  } }

	public	int		abilitiesCount	{ get { return abilities == null ? 0 : abilities.Length; } }

	public	AbilityDef	FindAbilityByType (AbilityType type)
	{
		if (abilities == null)
			return null;

		for (int i=0; i<abilities.Length; ++i)
		{
			if (abilities[i].type == type)
				return abilities[i];
		}
		return null;
	}

	// The number of seconds required for the wrestler to KO before it's "cashed"
	// For now, simply use a per-tier value, but this could be customizable in the
	// future.
	public	float		knockOutTime
	{
		// Scales linearly with tier: at tier 3 it is three times the per-tier value.
		get { return MetaGame.meta.knockoutTimePerTier * tier; }
	}
	
	// Stats for this wrestler at a particular level.
	public class Stats : IWrestlerStats
	{
		public static Stats ForWrestlerLevel (WrestlerDef def, int level)
		{
			// Only hp, attack and speed grow with level, through ApplyLevelBonus and the matching
			// per-point increase; constitution, charge time, weight, size and countdown multiplier
			// are copied unchanged.
			return new Stats
			{
				level = level,
				hp = WrestlerCard.ApplyLevelBonus (def.hp, MetaGame.meta.hpIncreasePerPoint, level),
				attack = WrestlerCard.ApplyLevelBonus (def.attack, MetaGame.meta.atkIncreasePerPoint, level),
				constitution = def.constitution,
				chargeTime = def.chargeTime,
				speed = WrestlerCard.ApplyLevelBonus (def.speed, MetaGame.meta.spdIncreasePerPoint, level),
				weight = def.weight,
				size = def.size,
				countDownMult = def.countDownMult,
			};
		}
		public int		level				{ get; private set; }
		public int		hp					{ get; private set; }
		public int		hpUnboosted			{ get { return hp; } }
		public int		attack				{ get; private set; }
		public float	constitution		{ get; private set; }
		public int		chargeTime			{ get; private set; }
		public int		speed				{ get; private set; }
		public int		weight				{ get; private set; }
		public float	size				{ get; private set; }
		public float	countDownMult		{ get; private set; }
	}

	public Sprite GetSprite (WrestlerSpriteType type)
	{
		switch(type)
		{
		case WrestlerSpriteType.FullBody:
			// The id is parsed again on each call and zero-padded to three digits, so id 42 loads
			// "card_042" from Resources.
			return Resources.Load <Sprite> ("card_" + int.Parse (this.id).ToString ("D3"));
		case WrestlerSpriteType.Puck:
		// Puck and any other type index the puck sprite array directly by the numeric id.
		default:
			return MetaGame.pucks.sprites[int.Parse (this.id)];
		}
	}
}
