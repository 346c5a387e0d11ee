/*
 * Holds one car's customisation: make and model, part and paint indices, name parts, perks and
 * rarity. Two constructors build it, one from a Photon hashtable and one from a JSON string, and
 * Serialize turns it back into JSON. Both constructors look up the make and model by name, in
 * Game's list when a Game exists and in Bootstrap's list otherwise. They call InitialiseComponents
 * only after that lookup succeeds, because the component array is sized from the make and model;
 * when it fails they return early and m_components stays null. The colour, value and upload
 * helpers depend on Bootstrap.Instance and its managers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarInstanceDefinition
{
	public CarMakeAndModel m_carMakeAndModel;
	public int m_body;
	public int m_color;
	public int m_decal = -1;
	public int m_wheels;
	public int m_aerial = -1;
	public int m_team;
	public bool m_live;
	public string m_carName = "Model A";
	public int m_suspension;
	public int m_AI_ID;
	public int m_namePart1;
	public int m_namePart2;
	public int m_garageIndex;
	public int m_storedGarageIndex = -1;
	public bool m_isMonster;
	public JSONObject m_statistics;
	public int m_windshield;
	public int m_owners;
	public int m_horn;

	public int m_flairBits;
	public int[] m_components;
	public Vector3 m_AI_SpawnPos = Vector3.zero;

	public string m_playfabID = string.Empty;
	/// <summary>
	/// Placeholder rarity. The JSON constructor, when it has perks, and Serialize both replace it
	/// with a letter derived from the perk count.
	/// </summary>
	public string m_rarity = "O";
	public string m_perkSlots = string.Empty;
	public List<string> m_perks = new List<string>();

	public string m_playerName = "NAMENAMENAME";

	public CarInstanceDefinition( CarMakeAndModel carMakeAndModel ) {
		m_carMakeAndModel = carMakeAndModel;
		// Random.Range with int arguments excludes the maximum, so both name parts fall in 0 to
		// 63.
		m_namePart1 = UnityEngine.Random.Range(0, 64);
		m_namePart2 = UnityEngine.Random.Range(0, 64);

		InitialiseComponents();
	}

	public CarInstanceDefinition( ExitGames.Client.Photon.Hashtable hashtable )
    {
		// Every key is optional, and a missing key leaves the field's initial value, so Decal
		// stays -1 and Rarity stays "O". Values are unboxed with direct casts, so each must be
		// stored as exactly the cast type.
		if( hashtable.ContainsKey("MakeModel") ) {
			string carMakeAndModel = (string)hashtable["MakeModel"];
			if ( Game.Instance != null ) {
				m_carMakeAndModel = Game.Instance.CarMakeModelList.Find( carMakeAndModel );
			}
			else {
				m_carMakeAndModel = Bootstrap.Instance.CarMakeModelList.Find( carMakeAndModel );
			}

			if( m_carMakeAndModel == null ) {
				Debug.LogError( "Unable to load " + carMakeAndModel );
			}
		}
		else {
			Debug.LogError( "Hashtable has no MakeModel key" );
		}

	  // Without a make and model nothing else is read.
	  if (m_carMakeAndModel == null)
	  {
		return;
	  }
		InitialiseComponents();

		if( hashtable.ContainsKey( "Team" ) ) {
			m_team = (int)hashtable["Team"];
		}

		if( hashtable.ContainsKey( "Body" ) ) {
			m_body = (int)hashtable["Body"];
		}

		if( hashtable.ContainsKey( "Color" ) ) {
			m_color =(int)hashtable["Color"];
		}

		if (hashtable.ContainsKey("Decal"))
		{
			m_decal = (int)hashtable["Decal"];
		}

		if( hashtable.ContainsKey( "Wheels" ) ) {
			m_wheels = (int)hashtable["Wheels"];
		}

		if (hashtable.ContainsKey("Aerial"))
		{
			m_aerial = (int)hashtable["Aerial"];
		}

		if ( hashtable.ContainsKey( "Suspension" ) ) {
			m_suspension = (int)hashtable["Suspension"];
		}

		if( hashtable.ContainsKey( "Windshield" ) ) {
			m_windshield = (int)hashtable["Windshield"];
		}


		if( hashtable.ContainsKey( "Rarity" ) ) {
			m_rarity = (string)hashtable["Rarity"];
		}

		// Only the presence of Live matters; its value is never read.
		if( hashtable.ContainsKey( "Live" ) ) {
			m_live = true;
		}

		if( hashtable.ContainsKey( "Owners" ) ) {
			m_owners = (int)hashtable["Owners"];
		}

		if( hashtable.ContainsKey( "Name1" ) ) {
			m_namePart1 = (int)hashtable["Name1"];
		}

		if( hashtable.ContainsKey( "Name2" ) ) {
			m_namePart2 = (int)hashtable["Name2"];
		}

		if( hashtable.ContainsKey( "Horn" ) ) {
			m_horn = (int)hashtable["Horn"];
		}

		if( hashtable.ContainsKey( "Components" ) ) {
			int[] components = (int[])hashtable["Components"];

			// An incoming array longer than the local one is rejected entirely. A shorter one
			// overwrites only the leading slots, and the rest keep the defaults from
			// InitialiseComponents.
			if( m_components.Length < components.Length ) {
				Debug.LogError( "Component length doesn't match!" );
			}
			else {
				for( int i = 0; i < components.Length; ++i ) {
					m_components[i] = components[i];
				}
			}
		}

		if( hashtable.ContainsKey( "Flair" ) ) {
			m_flairBits = (int)hashtable["Flair"];
		}
  	}

	/// <summary>
	/// The PlayFab JSON parser boxes whole numbers as ulong, or as long when they are negative. So
	/// most fields cast through ulong, while Decal, Aerial and the component entries, which may be
	/// -1, accept both types. Text that does not parse, or is not an object, leaves every field at
	/// its default.
	/// </summary>
	public CarInstanceDefinition( string definition, List<PerkDefinition> perks = null )
	{
		PlayFab.Json.JsonObject jsonObj;
		object jsonDataAsObj;

		PlayFab.Json.PlayFabSimpleJson.TryDeserializeObject( definition, out jsonDataAsObj );

		if( jsonDataAsObj == null ) {
			return;
		}

		jsonObj = jsonDataAsObj as PlayFab.Json.JsonObject;

		if( jsonObj == null ) {
			return;
		}

		object data;

		if( jsonObj.TryGetValue( "MakeModel", out data ) ) {
			if( Game.Instance != null ) {
				m_carMakeAndModel = Game.Instance.CarMakeModelList.Find( (string)data );
			}
            else if( Bootstrap.Instance != null )
            {
            	m_carMakeAndModel = Bootstrap.Instance.CarMakeModelList.Find( (string)data );
			}
			else
            {
				//how can this happen?!
            }
		}

		if( m_carMakeAndModel == null ) {
			Debug.LogError( "Can't load the CarMakeModel you requested!" );
			return;
		}

		InitialiseComponents();

		if( jsonObj.TryGetValue( "Team", out data ) ) {
			m_team = (int)(ulong)data;
		}

		if( jsonObj.TryGetValue( "Body", out data ) ) {
			m_body = (int)((ulong)data);
		}

		if( jsonObj.TryGetValue( "Color", out data ) ) {
			m_color = (int)((ulong)data);
		}

		if( jsonObj.TryGetValue( "Decal", out data ) ) {
			if( data is ulong) {
				m_decal = (int)(ulong)data;
			}
			else {
				m_decal = (int)((long)data);
			}
		}

		if( jsonObj.TryGetValue( "Aerial", out data ) ) {
			if( data is ulong) {
				m_aerial = (int)(ulong)data;
			}
			else {
				m_aerial = (int)((long)data);
			}
		}

		if( jsonObj.TryGetValue( "Wheels", out data ) ) {
			m_wheels = (int)((ulong)data);
		}

		if( jsonObj.TryGetValue( "Windshield", out data ) ) {
			m_windshield = (int)((ulong)data);
		}

		if( jsonObj.TryGetValue( "Suspension", out data ) ) {
			m_suspension = (int)((ulong)data);
		}

		if( jsonObj.TryGetValue( "Owners", out data ) ) {
			m_owners = (int)((ulong)data);
		}

		if( jsonObj.TryGetValue( "Rarity", out data ) ) {
			m_rarity = (string)data;
		}

		// Perks are looked up here only when the caller passed none. Each comma-separated name
		// goes through InventoryManager.GetPerk, and names it cannot find are dropped.
		if (perks == null && Bootstrap.Instance != null && Bootstrap.Instance.InventoryManager != null && jsonObj.TryGetValue("Perks", out data)) {
            var perkList = ((string)data).Split(',');
            if (perkList.Length > 0)
            {
                perks = new List<PerkDefinition>();
                foreach (var perkName in perkList)
                {
                    if (Bootstrap.Instance.InventoryManager.GetPerk(perkName) != null)
                    {
                        perks.Add(Bootstrap.Instance.InventoryManager.GetPerk(perkName));
                    }
                }
            }
		}

		// Rarity derived from perks overrides any Rarity read earlier: 0 perks gives C, 1 gives S,
		// 2 gives R and 3 gives L, while other counts keep the earlier value. m_perkSlots gets one
		// letter per perk in order, so an Attack perk followed by a Bonus perk gives "AB".
		if (perks != null)
		{
			m_perkSlots = string.Empty;

			switch (perks.Count)
			{
				case 0:
					m_rarity = "C";
					break;
				case 1:
					m_rarity = "S";
					break;
				case 2:
					m_rarity = "R";
					break;
				case 3:
					m_rarity = "L";
					break;
			}

      		m_perks.Clear();
			foreach (var perk in perks)
			{
        		m_perks.Add(perk.name);
        
				switch (perk.m_category)
				{
					case PerkDefinition.Category.Bonus:
						m_perkSlots += 'B';
						break;
					case PerkDefinition.Category.Attack:
						m_perkSlots += 'A';
						break;
					case PerkDefinition.Category.General:
						m_perkSlots += 'G';
						break;
					case PerkDefinition.Category.Style:
						m_perkSlots += 'S';
						break;
				}
			}
        
		}

		if (jsonObj.TryGetValue("Name1", out data)) {
			m_namePart1 = (int)((ulong)data);
		}

		if (jsonObj.TryGetValue("Name2", out data)) {
			m_namePart2 = (int)((ulong)data);
		}

		if( jsonObj.TryGetValue( "Horn", out data ) ) {
			m_horn = (int)((ulong)data);
		}

		// A value that is not an array becomes an empty array and copies nothing. Unlike the
		// hashtable constructor, a longer array is logged but still copied up to the local length.
		if( jsonObj.TryGetValue("Components", out data) ) {
			PlayFab.Json.JsonArray components = data as PlayFab.Json.JsonArray;
			if( components == null ) {
				components = new PlayFab.Json.JsonArray();
			}
			else if( m_components.Length < components.Count ) {
				Debug.LogError( "Component length doesn't match!" );
			}
			for( int i = 0; i < components.Count && i < m_components.Length; ++i ) {
				if( components[i] is ulong ) {
					m_components[i] = (int)((ulong)components[i]);
				}
				else {
					m_components[i] = (int)((long)components[i]);
				}
			}
		}

		if( jsonObj.TryGetValue( "AI_ID", out data ) ) {
			m_AI_ID = (int)((ulong)data);
		}

        object x;
        object y;
        object z;
		// The spawn position is set only when all three coordinates are present.
		if( jsonObj.TryGetValue( "AI_X", out x ) &&
			jsonObj.TryGetValue( "AI_Y", out y ) &&
			jsonObj.TryGetValue( "AI_Z", out z ) ) {
			m_AI_SpawnPos = new Vector3( SafeParseFloat( x ), SafeParseFloat( y ), SafeParseFloat( z ) );
		}

		if( jsonObj.TryGetValue( "Flair", out data ) ) {
			m_flairBits = (int)((ulong)data);
		}

	}

	public Car CreateForUI( Transform parent ) {
		if ( Bootstrap.Instance == null ) {
			return null;
		}

		return Bootstrap.Instance.CreateCarForUI( this, parent );
	}

	/// <summary>
	/// Returns false for a negative colour or one past the end of the paint list, which makes the
	/// colour getters fall back to gray or white. Bootstrap.Instance and its InventoryManager must
	/// exist.
	/// </summary>
	private bool HasPaintInfo()
	{
		if ( m_color < 0 ) {
			return false;
		}

		System.Collections.ICollection paintInfo = Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo;
		return paintInfo != null && m_color < paintInfo.Count;
	}

	public Color GetBottomBRDFColor()
	{
		if ( !HasPaintInfo() ) {
			return Color.gray;
		}

		return Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo[m_color].m_backingColor;
	}

	public Color GetTextColor()
	{
		if ( !HasPaintInfo() ) {
			return Color.white;
		}

		return Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo[m_color].m_textColor;
	}

	public Color GetTopLBColor()
	{
		// Gradient paints use the second backing colour on top. Other paints, and cars without
		// paint info, use the bottom colour.
		if ( HasPaintInfo() && Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo[m_color].m_useGradient ) {
			return Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo[m_color].m_backingColor2;
		}

		return GetBottomBRDFColor();
	}

	public void UploadCustomToPlayfab() 
	{
		// Cars that still carry the default empty m_playfabID are not uploaded.
		if ( m_playfabID != string.Empty ) {
			Bootstrap.Instance.PlayfabManager.UpdateCar( this );
		}
	}

	/// <summary>
	/// A JSON coordinate may arrive as a signed integer, an unsigned integer or a double. Any other
	/// type throws on the final cast.
	/// </summary>
	private float SafeParseFloat( object obj ) {
		if( obj is System.Int64 ) {
			return (float)((System.Int64)obj);
		}

		if( obj is System.UInt64 ) {
			return (float)((System.UInt64)obj);
		}

		return (float)((double)obj);
	}

	public InventoryManager.CarValue Value 
	{
        get { return Bootstrap.Instance.InventoryManager.CarValueInstance(this); }
	}

	public int GetStatistic( PlayfabManager.Statistic stat ) 
	{
		// Returns 0 both when there are no statistics and when the requested stat is missing.
		if ( m_statistics != null && m_statistics.HasField( stat.ID ) ) {
			return m_statistics[stat.ID].AsInt;
		}

		return 0;
	}

	private void InitialiseComponents() 
	{
		// One slot per component group of the make and model. Required groups start at option 0
		// and optional ones at -1.
		m_components = new int[m_carMakeAndModel.m_components.Count];
		for( int i = 0; i < m_carMakeAndModel.m_components.Count; ++i ) {
			if( m_carMakeAndModel.m_components[i].m_required ) {
				m_components[i] = 0;
			}
			else {
				m_components[i] = -1;
			}
		}
	}

	public void Randomise() 
	{
		InitialiseComponents();

		// The int overload excludes the maximum, so team falls in 0 to 2 and colour in 0 to 34.
		// Decal and aerial can come out as -1, and they are set to -1 when no Bootstrap exists.
		m_team = UnityEngine.Random.Range( 0, 3 );

		int colourMax = 35;
		m_color = UnityEngine.Random.Range( 0, colourMax );
		m_body = UnityEngine.Random.Range( 0, m_carMakeAndModel.m_bodyData.Count );
		if(Bootstrap.Instance != null)
		{
			m_decal = UnityEngine.Random.Range(-1, Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Decals).Count);
			m_aerial = UnityEngine.Random.Range(-1, Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials).Count);
		}
		else
		{
			m_decal = -1;
			m_aerial = -1;
		}

		m_suspension = UnityEngine.Random.Range( 0, 3 );
		m_wheels = UnityEngine.Random.Range( 0, 3 );

		m_namePart1 = UnityEngine.Random.Range(0, 100);
		m_namePart2 = UnityEngine.Random.Range(0, 100);

		// Required slots pick 0 to count-1. Optional slots pick from count+1 values shifted down
		// by one, so a count of 3 gives -1, 0, 1 or 2.
		for( int i = 0; i < m_carMakeAndModel.m_components.Count; ++i ) {
			if( m_carMakeAndModel.m_components[i].m_required ) {
				m_components[i] = UnityEngine.Random.Range( 0, m_carMakeAndModel.m_components[i].m_components.Count );
			}
			else {
				m_components[i] = UnityEngine.Random.Range( 0, m_carMakeAndModel.m_components[i].m_components.Count + 1) - 1;
			}
		}

    }

	/// <summary>
	/// Recomputes m_rarity from the perk count before writing, so calling this changes the object.
	/// The letters match the ones the JSON constructor uses. AI, flair, live and PlayFab ID fields
	/// are not written, so after a round trip through the JSON constructor they keep their
	/// defaults.
	/// </summary>
	public string Serialize() {
		PlayFab.Json.JsonObject jsonObj = new PlayFab.Json.JsonObject();

		switch (m_perks.Count)
		{
			case 0:
				m_rarity = "C";
				break;
			case 1:
				m_rarity = "S";
				break;
			case 2:
				m_rarity = "R";
				break;
			case 3:
				m_rarity = "L";
				break;
		}

		jsonObj.Add( "MakeModel", m_carMakeAndModel.name );
		jsonObj.Add( "Team", m_team );
		jsonObj.Add( "Body", m_body );
		jsonObj.Add( "Color", m_color );
		jsonObj.Add( "Decal", m_decal );
		jsonObj.Add( "Wheels", m_wheels );
		jsonObj.Add( "Aerial", m_aerial );
		jsonObj.Add( "Suspension", m_suspension );
		jsonObj.Add( "Components", m_components );
		jsonObj.Add( "Windshield", m_windshield );
		jsonObj.Add( "Name1", m_namePart1 );
		jsonObj.Add( "Name2", m_namePart2 );
		jsonObj.Add( "Owners", m_owners ); 
		jsonObj.Add( "Rarity", m_rarity );
		jsonObj.Add( "Horn", m_horn );
		jsonObj.Add( "PerkSlots", m_perkSlots );
			
		// Joins perk names with commas, so two perks give "x,y". The JSON constructor splits the
		// string back on commas.
		string perkString = string.Empty;
		for (int i = 0; i < m_perks.Count; i++)
		{
			if (i != 0)
			{
				perkString += ",";
			}
			perkString += m_perks[i];
		}
		jsonObj.Add( "Perks", perkString);

		return jsonObj.ToString();
	}
}
