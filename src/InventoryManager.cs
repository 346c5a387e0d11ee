/*
 * Keeps the player's garage of cars and their cosmetic items, scores cars, and builds PlayFab
 * catalog and drop-table entries. Cars arrive as PlayFab item instances whose comma-separated
 * custom data is parsed into CarInstanceDefinition objects held in m_cars, and m_selectedCar
 * points at the one CurrentCar returns. A random placeholder car fills the list until the first
 * stored car replaces it. Ownership and the seen state are kept per ItemGroup as hash sets of item
 * names, and equipping stores the item's index within its group list on the car. Update also
 * animates the emergency-light materials and swaps their texture according to the active scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using PlayFab.AdminModels;

public class InventoryManager : MonoBehaviour {

    /// <summary>
    /// Declaration order matters because GetItemListSorted sorts by descending m_rarity, so later
    /// values come before Common. Rarity.Other matches no case in the Rarity overload of
    /// AddCarsToPlayfabTable, so it adds no cars.
    /// </summary>
    public enum Rarity
    {
        Common, Special, Rare, Legendary, Other
    }

    public enum ItemGroup
    {
        Wheels, Aerials, Decals, Horns
    }

    /// <summary>
    /// Rarity of a single car part. PointValueValues.GetScore maps each value to a points field,
    /// and RarityToChar maps it to a letter.
    /// </summary>
    public enum ComponentRarity
    {
        Common, Special, Rare
    }

    /// <summary>
    /// An item's position in its group list is the index stored on a car when it is equipped.
    /// Reordering these lists therefore changes which item a parsed car's stored index refers to.
    /// </summary>
    [SerializeField][Header("Eqippable items")] List<EquipItemProperties>    m_wheelItems;
    [SerializeField] List<EquipItemProperties>    m_aerialItems;
    [SerializeField] List<EquipItemProperties>    m_decalItems;
    [SerializeField] List<EquipItemProperties>    m_hornItems;
    /// <summary>
    /// Perk assets, looked up by asset name in GetPerk and listed by GetPerkJSON.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("m_clientPerks")]
    [SerializeField] List<PerkDefinition>         m_perks;

    /// <summary>
    /// Items granted in OnEnable and again after Reset, regardless of what the player has bought.
    /// </summary>
    [SerializeField] List<EquipItemProperties>    m_alwaysGiveList;

    /// <summary>
    /// Particle prefabs passed to the local player car when the matching group is equipped; horns
    /// have none.
    /// </summary>
    [SerializeField][Header("Eqip particles")] Transform                     m_aerialEquipParticle;
    [SerializeField] Transform                     m_wheelEquipParticle;
    [SerializeField] Transform                     m_decalEquipParticle;
    
    [SerializeField][Header("Materials")] public Material                        m_carTexturesMaterial;
    [SerializeField]      public Material                        m_carChromeMaterial;
    /// <summary>
    /// Update animates both materials by stepping their texture offset. m_emergencyMaterial also
    /// swaps between m_emergencyTexture and m_blackTexture by scene, while the fast material only
    /// scrolls.
    /// </summary>
    [SerializeField]      public Material                        m_emergencyMaterial;
    [SerializeField]      public Material                        m_emergencyMaterialFast;
    [SerializeField]      public TeamProperties[]                m_teams;
    [SerializeField]      public PropCarVisual                   PropVisual;

    [SerializeField][Header("Randomly rolled properties")]   public PropCarMakeModelList            m_carMakeModelList;

    /// <summary>
    /// Bought slots. CarSlots adds them to m_startingSlots, and NextSlotPrice grows with this count
    /// only.
    /// </summary>
    int m_garageSlots = 0;
    [Header("Points values")]
    public PointValueList    m_pointsValues;
    /// <summary>
    /// Index into m_cars read by CurrentCar. SelectCar, AddIfCurrentStoredForUpload and
    /// DriveFirstCar set it.
    /// </summary>
    int                      m_selectedCar;
    int                      m_startingSlots;

    [Header("Racing pack cars")]
    public List<StoredCar>                         m_racingPackCars = new List<StoredCar>();

    /// <summary>
    /// Owned item names per group. A group has no entry until its first AddItem, so readers check
    /// ContainsKey first.
    /// </summary>
    Dictionary<InventoryManager.ItemGroup, HashSet<string>> m_ownedItems = new Dictionary<InventoryManager.ItemGroup, HashSet<string>>();

    /// <summary>
    /// Names the player has seen per group, mirrored in PlayerPrefs keys of the form
    /// Seen.&lt;group&gt;.&lt;name&gt;. IsNew reads this set.
    /// </summary>
    Dictionary<InventoryManager.ItemGroup, HashSet<string>> m_seenItems = new Dictionary<InventoryManager.ItemGroup, HashSet<string>>();

    public List<WindshieldColor> m_windshieldColors = new List<WindshieldColor>();

    public List<PaintType> m_paintTypes = new List<PaintType>();

    /// <summary>
    /// Indexed by a car's m_owners value to add that entry's points when scoring. AddInventoryCar
    /// maps a stored -1 to 0 before it is used here.
    /// </summary>
    public OwnerMapItem[] m_ownerDirtinessMap = new OwnerMapItem[5];

    /// <summary>
    /// Tracks which texture m_emergencyMaterial currently holds. Update uses it so a texture is set
    /// only when the scene changes between game and any other scene.
    /// </summary>
    private bool m_emergencyIsBlack = true;

    public Texture m_emergencyTexture;
    public Texture m_blackTexture;

    [Header("Textures")] public float m_emergencySpeed = 2.3f;

    /// <summary>
    /// Value tiers. CarValueInstance maps the letters C, S, R and L to indices 0 to 3, and
    /// otherwise scans from the end for the first m_minPoints at or below a car's points, so
    /// entries must rise in m_minPoints.
    /// </summary>
    public CarValue[] m_carValues = new CarValue[1];

    /// <summary>
    /// Garage cars. Until a stored car arrives it holds one placeholder from CreateTempCar, so
    /// CurrentCar has something to return.
    /// </summary>
    List<CarInstanceDefinition> m_cars                       = new List<CarInstanceDefinition>();
    /// <summary>
    /// Defaults for NextSlotPrice and MaxSlots until SetSlotPrices replaces them.
    /// </summary>
    int                         m_slotBuyPriceAdd       = 10;
    int                         m_slotBuyPriceMultiplier= 5;
    int                         m_maxSlots              = 5;

    private void Start()
    {
        // Starts dark; Update switches to the emergency texture once the active scene is game.
        m_emergencyMaterial.SetTexture("_MainTex", m_blackTexture);
    }

    /// <summary>
    /// Every read of this property also writes the current nickname into the selected car.
    /// m_selectedCar must be a valid index into m_cars.
    /// </summary>
    public CarInstanceDefinition CurrentCar
    {
        get
        {

            m_cars[m_selectedCar].m_playerName = Bootstrap.Instance.PlayfabManager.Nickname;
            return m_cars[m_selectedCar];
        }
    }

    /// <summary>
    /// Selects the first car whose PlayFab ID matches. With no match, the previous selection stays.
    /// </summary>
    public void SelectCar(string car)
    {
        for(int i=0; i < m_cars.Count; i++)
        {
            if(m_cars[i].m_playfabID == car)
            {
                m_selectedCar       = i;
                break;
            }
        }
    }

    public int MaxSlots
    {
        get
        {
            return m_maxSlots;
        }
    }

    /// <summary>
    /// Searches decals, then aerials, wheels and horns, and returns the item from the first group
    /// whose list holds that name, or null. Each hit runs Find twice: once to test and once to
    /// index.
    /// </summary>
    public EquipItemProperties FindEquippableItem(string ID)
    {
        if (Find(ItemGroup.Decals, ID) != -1)
        {
            return GetItemList(ItemGroup.Decals)[Find(ItemGroup.Decals, ID)];
        }

        if(Find(ItemGroup.Aerials, ID) != -1)
        {
            return GetItemList(ItemGroup.Aerials)[Find(ItemGroup.Aerials, ID)];
        }

        if(Find(ItemGroup.Wheels, ID) != -1)
        {
            return GetItemList(ItemGroup.Wheels)[Find(ItemGroup.Wheels, ID)];
        }

        if(Find(ItemGroup.Horns, ID) != -1)
        {
            return GetItemList(ItemGroup.Horns)[Find(ItemGroup.Horns, ID)];
        }

        return null;
    }

	/// <summary>
	/// Empties the garage and adds a new placeholder car, then drops all ownership and re-grants
	/// the always-give items. The seen set and slot counts are left as they are.
	/// </summary>
	public void Reset()
    {
        m_cars.Clear();
        CreateTempCar();
        m_ownedItems                    = new Dictionary<ItemGroup, HashSet<string>>();

        foreach (EquipItemProperties prop in m_alwaysGiveList)
        {
            AddItem(prop);
        }
    }

    public int FreeSlots
    {
        get
        {
            return CarSlots - m_cars.Count;
        }
    }

    public int CarSlots
    {
        get
        {
            // Starting slots come from StartingSlots and bought ones from AddExtraSlot. ClearSlots
            // resets only the bought part.
            return m_garageSlots + m_startingSlots;
        }
    }

    public int StartingSlots
    {
        set
        {
            m_startingSlots = value;
        }
    }

    public int NextSlotPrice
    {
        get
        {
            // Price rises linearly with bought slots only. With the defaults of 10 and 5 and two
            // bought slots, the price is 10 + 2 * 5 = 20; starting slots do not raise it.
            return m_slotBuyPriceAdd + (m_garageSlots * m_slotBuyPriceMultiplier);
        }
    }

    /// <summary>
    /// Replaces the default pricing and the cap that MaxSlots reports.
    /// </summary>
    public void SetSlotPrices(int multiplier, int addition, int maxSlots)
    {
        m_slotBuyPriceAdd           = addition;
        m_slotBuyPriceMultiplier    = multiplier;
        m_maxSlots                  = maxSlots;
    }

    public void AddExtraSlot(int amount = 1)
    {
        m_garageSlots += amount;
    }

    public void ClearSlots()
    {
        m_garageSlots = 0;
    }

    /// <summary>
    /// Removes only the first car with that PlayFab ID.
    /// </summary>
    public void RemoveCar(string car)
    {
        for(int i=0; i < m_cars.Count; i++)
        {
            if(m_cars[i].m_playfabID == car)
            {
                m_cars.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Needs at least one car. It selects the first car locally and passes the same ID to the
    /// PlayFab manager.
    /// </summary>
    public void DriveFirstCar()
    {
        SelectCar(m_cars[0].m_playfabID);
        Bootstrap.Instance.PlayfabManager.SelectCar(m_cars[0].m_playfabID);
    }

    public int CarCount
    {
        get
        {
            return m_cars.Count;
        }
    }

    public List<CarInstanceDefinition> CarList
    {
        get
        {
            // Returns the live list, so callers that add or remove entries change the garage
            // directly.
            return m_cars;
        }
    }

    /// <summary>
    /// Returns the serialized list itself. Values outside the four groups give null.
    /// </summary>
    public List<EquipItemProperties> GetItemList(ItemGroup ItemGroup)
    {
        switch (ItemGroup)
        {
            case ItemGroup.Wheels: return m_wheelItems;
            case ItemGroup.Aerials: return m_aerialItems;
            case ItemGroup.Decals: return m_decalItems;
            case ItemGroup.Horns: return m_hornItems;

            default: return null;
        }
    }

    public List<PerkDefinition> Perks
    {
        get
        {
            return m_perks;
        }
    }

    /// <summary>
    /// Builds a comma-separated list of quoted perk names, without surrounding brackets. It
    /// includes perks of the given category and exclusivity whose catalog version is at or below
    /// the one passed. Perks A and B give "A", "B", and no match gives an empty string.
    /// </summary>
    public string GetPerkJSON(PerkDefinition.Category category, bool exclusive, int catalogVersion)
    {
        string result = string.Empty;
        int count = 0;
        foreach(PerkDefinition perk in m_perks)
        {
            if(perk.m_category == category && perk.m_isExclusive == exclusive && perk.m_catalogVersion <= catalogVersion)
            {
                if(count != 0)
                {
                    result += ", ";
                }
                result += "\"" + perk.name + "\"";

                count++;
            }
        }
        return result;
    }

    /// <summary>
    /// Matches perks by asset name and returns the first one, or null.
    /// </summary>
    public PerkDefinition GetPerk(string ID)
    {
        foreach(PerkDefinition perk in m_perks)
        {
            if(perk.name == ID)
            {
                return perk;
            }
        }
        return null;
    }

    /// <summary>
    /// Sorts for display before filtering. Owned items come first because false sorts before true,
    /// then higher m_rarity first. Aerials and decals first place items with m_unlockable false
    /// ahead of unlockable ones. The Where keeps exclusive items only when they are owned, and the
    /// stable sort keeps list order on ties.
    /// </summary>
    public List<EquipItemProperties> GetItemListSorted(ItemGroup ItemGroup)
    {
        switch (ItemGroup)
        {
            case ItemGroup.Wheels: return m_wheelItems.OrderBy(x => !HasItem(x)).ThenByDescending(x => x.m_rarity).Where(x => !x.m_isExclusive || HasItem(x)).ToList();
            case ItemGroup.Aerials: return m_aerialItems.OrderBy(x => x.m_unlockable).ThenBy(x => !HasItem(x)).ThenByDescending(x => x.m_rarity).Where(x => !x.m_isExclusive || HasItem(x)).ToList();
            case ItemGroup.Decals: return m_decalItems.OrderBy(x => x.m_unlockable).ThenBy(x => !HasItem(x)).ThenByDescending(x => x.m_rarity).Where(x => !x.m_isExclusive || HasItem(x)).ToList();
            case ItemGroup.Horns: return m_hornItems.OrderBy(x => !HasItem(x)).ThenByDescending(x => x.m_rarity).Where(x => !x.m_isExclusive || HasItem(x)).ToList();

            default: return null;
        }
    }

    /// <summary>
    /// Moves the selected car to the next make in the shared list and replaces the entry with a new
    /// instance of that make. It then picks a color from 0 to 34 and a team from 0 to 2, since
    /// integer Range excludes the top. With four makes and the current one at index 3, (3 + 1) % 4
    /// gives 0. A make not found in the list leaves index 0, which gives 1.
    /// </summary>
    public void RollRandomCar()
    {
        int index = 0;
        for (int i = 0; i < Bootstrap.Instance.m_carMakeModelList.m_carDefinitionList.Count; i++)
        {
            if (m_cars[m_selectedCar].m_carMakeAndModel == Bootstrap.Instance.m_carMakeModelList.m_carDefinitionList[i])
            {
                index = i;
                break;
            }
        }
        index = (index + 1) % (Bootstrap.Instance.m_carMakeModelList.m_carDefinitionList.Count);

        m_cars[m_selectedCar] = new CarInstanceDefinition(Bootstrap.Instance.m_carMakeModelList.m_carDefinitionList[index]);
        CurrentCar.m_color = UnityEngine.Random.Range(0, 35);
        CurrentCar.m_team = UnityEngine.Random.Range(0, 3);
    }

    /// <summary>
    /// Acts only when the current car already has a PlayFab ID. It appends a new car with the same
    /// make and team and selects it, leaving the stored car unchanged.
    /// </summary>
    public void AddIfCurrentStoredForUpload()
    {
        if (CurrentCar.m_playfabID != string.Empty)
        {
            CarInstanceDefinition car   = new CarInstanceDefinition(CurrentCar.m_carMakeAndModel);
            car.m_team                  = CurrentCar.m_team;
            m_cars.Add(car);
            m_selectedCar               = m_cars.Count - 1;
        }
    }

    /// <summary>
    /// Logs each scoring term and then the total from GetPointsForCar. It indexes the same tables,
    /// so the same range rules apply.
    /// </summary>
    public void DebugDumpPoints(CarInstanceDefinition car)
    {
        Debug.Log("Car make and model: " + car.m_carMakeAndModel.m_points);
        Debug.Log("Body: " + m_pointsValues.m_pointsBody.GetScore(car.m_carMakeAndModel.m_bodyData[car.m_body].m_rarity));
        Debug.Log("Suspension: " + m_pointsValues.m_pointsSuspension.GetScore(ComponentRarity.Common));
        Debug.Log("Owner: " + m_ownerDirtinessMap[car.m_owners].m_points);
        for (int i = 0; i < car.m_components.Length; i++)
        {
            if (car.m_components[i] == -1)
            {
                Debug.Log("Component " + i + ": " + m_pointsValues.m_pointsComponents[i].GetScore(null));
            }
            else
            {
                Debug.Log("Component " + i + ": " + m_pointsValues.m_pointsComponents[i].GetScore(car.m_carMakeAndModel.m_components[i].m_components[car.m_components[i]].m_rarity));
            }
        }
        Debug.Log("Windshield: " + m_pointsValues.m_pointsWindshield.GetScore(m_windshieldColors[car.m_windshield].m_rarity));
        Debug.Log("Suspension: " + m_pointsValues.m_pointsSuspension.GetScore(car.m_suspension == 0 ? ComponentRarity.Common : ComponentRarity.Special));
        Debug.Log("Total: " + GetPointsForCar(car));
    }

    /// <summary>
    /// Sums the make's points plus body, suspension, one term per component slot, windshield and
    /// owner entry. Suspension 0 scores as Common and any other value as Special, and a component
    /// slot of -1 scores m_pointsNone through GetScore(null). For example, make 100, a Rare body
    /// worth 30, suspension 0 worth 5, two empty slots worth 0, windshield 10 and owner 15 give
    /// 160. Each index must be in range of its table.
    /// </summary>
    public int GetPointsForCar(CarInstanceDefinition car)
    {
        int calculatedPoints = 0;
        calculatedPoints += car.m_carMakeAndModel.m_points;
        calculatedPoints += m_pointsValues.m_pointsBody.GetScore(car.m_carMakeAndModel.m_bodyData[car.m_body].m_rarity);
        calculatedPoints += m_pointsValues.m_pointsSuspension.GetScore(car.m_suspension == 0 ? ComponentRarity.Common : ComponentRarity.Special);
        for (int i = 0; i < car.m_components.Length; i++)
        {
            if (car.m_components[i] == -1)
            {
                calculatedPoints += m_pointsValues.m_pointsComponents[i].GetScore(null);
            }
            else
            {
                calculatedPoints += m_pointsValues.m_pointsComponents[i].GetScore(car.m_carMakeAndModel.m_components[i].m_components[car.m_components[i]].m_rarity);
            }
        }
        calculatedPoints += m_pointsValues.m_pointsWindshield.GetScore(m_windshieldColors[car.m_windshield].m_rarity);
        calculatedPoints += m_ownerDirtinessMap[car.m_owners].m_points;
        return calculatedPoints;
    }

    /// <summary>
    /// Rarity letters from stored data pick fixed tiers 0 to 3, so the letter cases need at least
    /// four entries. Any other value, such as the O default, is valued by points. With thresholds
    /// 0, 100, 200 and 300 and 250 points, the backward scan stops at index 2; below every
    /// threshold it falls back to entry 0.
    /// </summary>
    public CarValue CarValueInstance(CarInstanceDefinition car)
    {
        switch (car.m_rarity)
        {
            case "C" : return m_carValues[0];
            case "S" : return m_carValues[1];
            case "R" : return m_carValues[2];
            case "L" : return m_carValues[3];
            default: break;
        }

        int calculatedPoints = GetPointsForCar(car);
        for (int i = m_carValues.Length - 1; i >= 0; i--)
        {
            if(m_carValues[i].m_minPoints <= calculatedPoints)
            {
                return m_carValues[i];
            }
        }
        return m_carValues[0];
    }

    /// <summary>
    /// Returns N only for values outside the three declared ones.
    /// </summary>
    public static string RarityToChar(ComponentRarity rarity)
    {
        switch (rarity)
        {
            case ComponentRarity.Common : return "C";
            case ComponentRarity.Rare   : return "R";
            case ComponentRarity.Special: return "S";

            default: break;
        }

        return "N";
    }

    public void Update()
    {
        // Offsets advance in whole steps. At speed 2.3 each step lasts 0.5 / 2.3, about 0.217
        // seconds, and moves the x offset by half a texture width. The fast material steps twice
        // as often.
        float frametime = 0.5f / m_emergencySpeed;

        int offset = (int)(Time.realtimeSinceStartup / frametime);
        int fastOffset = (int)(Time.realtimeSinceStartup / (frametime / 2));

        m_emergencyMaterial.SetTextureOffset("_MainTex", new Vector2(offset * 0.5f, 0));
        m_emergencyMaterialFast.SetTextureOffset("_MainTex", new Vector2(fastOffset * 0.5f, 0));

        // The flag makes the texture swap happen once per scene change rather than every frame.
        if ((m_emergencyIsBlack) && (SceneManagerHelper.ActiveSceneName == "game"))
        {
            m_emergencyIsBlack = false;
            m_emergencyMaterial.SetTexture("_MainTex", m_emergencyTexture);
        }
        else if (!m_emergencyIsBlack && SceneManagerHelper.ActiveSceneName != "game")
        {
            m_emergencyIsBlack = true;
            m_emergencyMaterial.SetTexture("_MainTex", m_blackTexture);
        }
    }

    /// <summary>
    /// Only asks the PlayFab manager for the stats. The two-argument overload stores the returned
    /// JSON on the matching car.
    /// </summary>
    public void UpdateStatsForCar(string ID)
    {
        Bootstrap.Instance.PlayfabManager.GetStatsForCar(ID);
    }

    /// <summary>
    /// Parses the stats into the first car with that ID; an unknown ID is ignored.
    /// </summary>
    public void UpdateStatsForCar(string ID, string stats)
    {
        foreach (CarInstanceDefinition car in m_cars)
        {
            if (car.m_playfabID == ID)
            {
                car.m_statistics = new JSONObject(stats, -2, false, false);
                break;
            }
        }
    }

    /// <summary>
    /// Parses comma-separated strings into a new car and appends it. Body holds make name, body
    /// index and suspension, then an optional rarity and perk slots; X,2,0,R gives make X, body 2,
    /// suspension 0 and rarity R, which overrides data.rarity. Facade gives the windshield at 0,
    /// owners at 2 and name parts at 3 and 4; entry 1 is not read. int.Parse throws on any
    /// non-numeric field.
    /// </summary>
    public CarInstanceDefinition AddInventoryCar(PlayfabManager.JSONCarResult data)
    {
        string[] body       = data.body.Split(',');
        string[] components = (string.IsNullOrEmpty(data.components)) ? new string[0] : data.components.Split(',');
        string[] custom     = data.custom.Split(',');
        string[] facade     = data.facade.Split(',');
        string rarity = data.rarity;
        if(body.Length > 3)
        {
            rarity = body[3];
        }

        CarInstanceDefinition newCar                               = new CarInstanceDefinition(Bootstrap.Instance.m_carMakeModelList.Find(body[0]));
        // Starts from the player's team; a custom entry at index 7 overrides it below.
        newCar.m_team           = Bootstrap.Instance.PlayfabManager.Team;
        newCar.m_playfabID      = data.item;
        newCar.m_body           = int.Parse(body[1]);
        newCar.m_suspension     = int.Parse(body[2]);
        newCar.m_windshield     = int.Parse(facade[0]);
        newCar.m_owners         = int.Parse(facade[2]);
        newCar.m_rarity         = rarity;

        if (!string.IsNullOrEmpty(data.perks))
        {
            newCar.m_perks       = data.perks.Split(',').ToList();
        }

        if (!string.IsNullOrEmpty(data.statistics))
        {
            newCar.m_statistics  = new JSONObject(data.statistics, -2, false, false);
        }

        // A stored -1 owner count becomes 0 so it can index m_ownerDirtinessMap during scoring.
        if (newCar.m_owners == -1)
        {
            newCar.m_owners     = 0;
        }

        // Custom holds color, wheels, aerial and decal, then an optional garage index at 4, team
        // at 7 and horn at 8. Entries 5 and 6 are not read.
        newCar.m_color          = int.Parse(custom[0]);
        newCar.m_wheels         = int.Parse(custom[1]);
        newCar.m_aerial         = int.Parse(custom[2]);
        newCar.m_decal          = int.Parse(custom[3]);

        if (custom.Length >= 5)
        {
            // Both indices start equal, so UploadChangedGarageIndices sees no change until the
            // garage index is moved.
            newCar.m_garageIndex        = int.Parse(custom[4]);
            newCar.m_storedGarageIndex  = int.Parse(custom[4]);
        }
        if (custom.Length >= 8)
        {
            newCar.m_team               = int.Parse(custom[7]);
        }
        if(custom.Length >= 9)
        {
            newCar.m_horn              = int.Parse(custom[8]);
        }

        if(body.Length > 4)
        {
            newCar.m_perkSlots      = body[4];
        }
        if(facade.Length > 3)
        {
            newCar.m_namePart1      = int.Parse(facade[3]);
            newCar.m_namePart2      = int.Parse(facade[4]);
        }

        // Fills component slots from the list in order. Slots beyond the list keep the value the
        // constructor gave them.
        for (int i = 0; i < newCar.m_components.Length; i++)
        {
            if(i < components.Length)
            {
                newCar.m_components[i]  = int.Parse(components[i]);
            }
        }

        // A lone car with an empty PlayFab ID is the placeholder from CreateTempCar, so the first
        // stored car replaces it.
        if (m_cars.Count == 1 && (m_cars[0].m_playfabID == string.Empty))
        {
            // Clear temp car.
            m_cars.Clear();
        }
        m_cars.Add(newCar);
        return newCar;
    }

    /// <summary>
    /// Uploads custom data only for stored cars whose garage index has moved. It then records the
    /// new index, so a repeated call skips them.
    /// </summary>
    public void UploadChangedGarageIndices()
    {
        foreach (CarInstanceDefinition car in m_cars)
        {
            if(car.m_playfabID != string.Empty && car.m_storedGarageIndex != car.m_garageIndex)
            {
                car.UploadCustomToPlayfab();
                car.m_storedGarageIndex = car.m_garageIndex;
            }
        }
    }

    /// <summary>
    /// Linear search by PlayFab ID; returns the first match or null.
    /// </summary>
    public CarInstanceDefinition Find(string ID)
    {
        foreach(CarInstanceDefinition car in m_cars)
        {
            if(car.m_playfabID == ID)
            {
                return car;
            }
        }
        return null;
    }

    /// <summary>
    /// Copies custom data into the container that AddInventoryCar parses. Body, Custom and Facade
    /// are read directly, so the caller checks those keys first. Rarity defaults to O, which
    /// matches no letter in CarValueInstance, so such cars are valued by points.
    /// </summary>
    private PlayfabManager.JSONCarResult PlayfabItemToJSONContainer(PlayFab.ClientModels.ItemInstance car)
    {
        PlayfabManager.JSONCarResult data = new PlayfabManager.JSONCarResult();
        data.item               = car.ItemInstanceId;
        data.body               = car.CustomData["Body"];
        data.custom             = car.CustomData["Custom"];
        data.facade             = car.CustomData["Facade"];
        if (car.CustomData.ContainsKey("Components"))
        {
            data.components         = car.CustomData["Components"];
        }
        data.rarity             = "O";
        if(car.CustomData.ContainsKey("Rarity"))
        {
            data.rarity = car.CustomData["Rarity"];
        }

        if(car.CustomData.ContainsKey("Perks"))
        {
            data.perks = car.CustomData["Perks"];
        }
        if(car.CustomData.ContainsKey("Stats"))
        {
            data.statistics = car.CustomData["Stats"];
        }

        return data;
    }

    /// <summary>
    /// Returns the existing car if this instance is already in the garage. Items without custom
    /// data, or missing any of Body, Custom and Facade, are logged, their removal is requested from
    /// the PlayFab manager, and null is returned.
    /// </summary>
    public CarInstanceDefinition AddInventoryCar(PlayFab.ClientModels.ItemInstance car)
    {
        // Check car doesnt already exist.
        if(Find(car.ItemInstanceId) != null)
        {
            return Find(car.ItemInstanceId);
        }

        if(car.CustomData == null || !car.CustomData.ContainsKey("Body") || !car.CustomData.ContainsKey("Custom") || !car.CustomData.ContainsKey("Facade"))
        {
            Debug.LogError("Car " + car.ItemInstanceId + " is broken!");
            Bootstrap.Instance.PlayfabManager.RemoveInventoryItem(car.ItemInstanceId, null);
            return null;
        }
        return AddInventoryCar(PlayfabItemToJSONContainer(car));
    }

    /// <summary>
    /// Collects catalog entries for every item in the four groups except one named item per group.
    /// These are the same names the per-group drop-table methods skip.
    /// </summary>
    public List<CatalogItem> GetPlayfabCatalogItems()
    {
        List<CatalogItem> items = new List<CatalogItem>();
        foreach (EquipItemProperties wheel in m_wheelItems)
        {
            if (wheel.name != "Wheel 1")
            {
                items.Add(wheel.ToPlayfabCatalogItem());
            }
        }
        foreach (EquipItemProperties aerial in m_aerialItems)
        {
            if (aerial.name != "Aerial 0")
            {
                items.Add(aerial.ToPlayfabCatalogItem());
            }
        }
        foreach (EquipItemProperties decal in m_decalItems)
        {
            if (decal.name != "Decal0")
            {
                items.Add(decal.ToPlayfabCatalogItem());
            }
        }
        foreach (EquipItemProperties horn in m_hornItems)
        {
            if (horn.name != "Horn0")
            {
                items.Add(horn.ToPlayfabCatalogItem());
            }
        }
        return items;
    }
    /// <summary>
    /// Exclusive items never enter random tables. Every other part gets weight 1, so parts of one
    /// rarity are equally likely.
    /// </summary>
    private void AddPart(EquipItemProperties item, RandomResultTable table)
    {
        if (item.m_isExclusive)
        {
            return;
        }
        ResultTableNode node    = new ResultTableNode();
        node.ResultItemType     = ResultTableNodeType.ItemId;
        node.ResultItem         = item.name;
        node.Weight             = 1;
        table.Nodes.Add(node);
    }

    /// <summary>
    /// Cars marked m_ignoreAndDontUpload are skipped. The result ID is CAR_ followed by the asset
    /// name. The weight is m_weighting, or a flat 100 when ignoreWeight is set, so every car in
    /// that call weighs the same.
    /// </summary>
    private void AddCarToDropTable(CarMakeAndModel car, RandomResultTable table, bool ignoreWeight = false)
    {
        if (car.m_ignoreAndDontUpload)
        {
            return;
        }

        ResultTableNode node    = new ResultTableNode();
        node.ResultItemType     = ResultTableNodeType.ItemId;
        node.ResultItem         = "CAR_" + car.name;
        if (!ignoreWeight)
        {
            node.Weight         = car.m_weighting;
        }
        else
        {
            node.Weight         = 100;
        }
        table.Nodes.Add(node);
    }

    /// <summary>
    /// Adds cars whose own component rarity matches, weighted by m_weighting.
    /// </summary>
    public void AddCarsToPlayfabTable(ComponentRarity rarity, RandomResultTable table)
    {
        foreach(CarMakeAndModel car in m_carMakeModelList.m_carDefinitionList)
        {
            if(car.m_rarity == rarity)
            {
                AddCarToDropTable(car, table);
            }
        }
    }

    /// <summary>
    /// Shop-category tables give every matching car the flat weight of 100.
    /// </summary>
    public void AddCarsToPlayfabTable(CarMakeAndModel.ShopCategory category, RandomResultTable table)
    {
        foreach (CarMakeAndModel car in m_carMakeModelList.m_carDefinitionList)
        {
            if(car.m_shopCategory == category)
            {
                AddCarToDropTable(car, table, true);
            }
        }
    }

    /// <summary>
    /// Uses each make's allow flag for the requested rarity.
    /// </summary>
    public void AddCarsToPlayfabTable(Rarity rarity, RandomResultTable table)
    {
        foreach (CarMakeAndModel car in m_carMakeModelList.m_carDefinitionList)
        {
            switch(rarity)
            {
                case Rarity.Common      : if (car.m_allowCommon)         { AddCarToDropTable(car, table); } break;
                case Rarity.Special     : if (car.m_allowSpecial)        { AddCarToDropTable(car, table); } break;
                case Rarity.Rare        : if (car.m_allowRare)           { AddCarToDropTable(car, table); } break;
                case Rarity.Legendary   : if (car.m_allowLegendary)      { AddCarToDropTable(car, table); } break;
            }
        }
    }

    public void AddWheelsToPlayfabTable(Rarity rarity, RandomResultTable table)
    {
        foreach (EquipItemProperties wheel in m_wheelItems)
        {
            if (wheel.name != "Wheel 1" && wheel.m_rarity == rarity)
            {
                AddPart(wheel, table);
            }
        }
    }

    public void AddAerialsToPlayfabTable(Rarity rarity, RandomResultTable table)
    {
        foreach (EquipItemProperties aerial in m_aerialItems)
        {
            if (aerial.name != "Aerial 0" && aerial.m_rarity == rarity)
            {
                AddPart(aerial, table);
            }
        }
    }

    public void AddDecalsToPlayfabTable(Rarity rarity, RandomResultTable table)
    {
        foreach (EquipItemProperties decal in m_decalItems)
        {
            if (decal.name != "Decal0" && decal.m_rarity == rarity)
            {
                AddPart(decal, table);
            }
        }
    }

    public void AddHornsToPlayfabTable(Rarity rarity, RandomResultTable table)
    {
        foreach (EquipItemProperties horn in m_hornItems)
        {
            if (horn.name != "Horn0" && horn.m_rarity == rarity)
            {
                AddPart(horn, table);
            }
        }
    }

    /// <summary>
    /// Fills one table with wheels, aerials, decals and horns of one rarity, in that order. Each
    /// group skips its one named item and any exclusives.
    /// </summary>
    public void AddPartsToPlayfabTable(Rarity rarity, RandomResultTable table)
    {
        AddWheelsToPlayfabTable(rarity, table);
        AddAerialsToPlayfabTable(rarity, table);
        AddDecalsToPlayfabTable(rarity, table);
        AddHornsToPlayfabTable(rarity, table);
    }

    /// <summary>
    /// Marks as seen every item that is not unlockable or already has a Seen PlayerPrefs key, plus
    /// the horn named Horn0. See writes the key only for items not yet in the set. Afterwards it
    /// grants the always-give items and ensures a placeholder car exists.
    /// </summary>
    void OnEnable()
    {
        foreach (EquipItemProperties wheel in m_wheelItems)
        {
            if(!wheel.m_unlockable || PlayerPrefs.HasKey("Seen." + ItemGroup.Wheels.ToString() + "." + wheel.name))
                See(wheel.m_group, wheel.name);
        }
        foreach (EquipItemProperties aerial in m_aerialItems)
        {
            if (!aerial.m_unlockable || PlayerPrefs.HasKey("Seen." + ItemGroup.Aerials.ToString() + "." + aerial.name))
                See(aerial.m_group, aerial.name);
        }
        foreach (EquipItemProperties decal in m_decalItems)
        {
            if (!decal.m_unlockable || PlayerPrefs.HasKey("Seen." + ItemGroup.Decals.ToString() + "." + decal.name))
                See(decal.m_group, decal.name);
        }
        foreach (EquipItemProperties horn in m_hornItems)
        {
            if (!horn.m_unlockable || horn.name == "Horn0" || PlayerPrefs.HasKey("Seen." + ItemGroup.Horns.ToString() + "." + horn.name))
                See(horn.m_group, horn.name);
        }


        foreach (EquipItemProperties prop in m_alwaysGiveList)
        {
            AddItem(prop);
        }

        CreateTempCar();
    }

    /// <summary>
    /// Only when the garage is empty, adds a random make with color 0 to 14 and team 0 to 2.
    /// </summary>
    private void CreateTempCar()
    {
        if (m_cars.Count == 0)
        {
            CarInstanceDefinition car = new CarInstanceDefinition(Bootstrap.Instance.m_carMakeModelList.Random());
            car.m_color = UnityEngine.Random.Range(0, 15);
            car.m_team = UnityEngine.Random.Range(0, 3);
            m_cars.Add(car);
        }
    }

    /// <summary>
    /// The index must be within m_wheelItems; it is the same index stored in a car's m_wheels.
    /// </summary>
    public Transform GetWheelParticles(int index)
    {
        return m_wheelItems[index].m_wheelParticles;
    }

    /// <summary>
    /// Equips on CurrentCar when no car is given.
    /// </summary>
    public bool EquipItem(EquipItemProperties item, CarInstanceDefinition car = null)
    {
        return EquipItem(item.m_group, item.name, car);
    }

    public bool IsEquipped(EquipItemProperties item)
    {
        // Compares the item's index in its group list with the matching slot on CurrentCar.
        int index = Find(item.m_group, item.name);
        switch (item.m_group)
        {
            case ItemGroup.Aerials: return CurrentCar.m_aerial      == index;
            case ItemGroup.Wheels:  return CurrentCar.m_wheels      == index;
            case ItemGroup.Decals:  return CurrentCar.m_decal       == index;
            case ItemGroup.Horns:   return CurrentCar.m_horn       == index;

            default: return false;
        }
    }

    /// <summary>
    /// Returns the position of the first item with that name in the group's list, or -1.
    /// </summary>
    int Find(ItemGroup itemGroup, string ID)
    {
        for(int i=0; i < GetItemList(itemGroup).Count; i++)
        {
            if(GetItemList(itemGroup)[i].name == ID)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns null for an index at or past the end of the list.
    /// </summary>
    public EquipItemProperties ItemAtIndex(ItemGroup itemGroup, int index)
    {
        if(index >= GetItemList(itemGroup).Count)
        {
            return null;
        }
        return GetItemList(itemGroup)[index];
    }

    public void See(EquipItemProperties prop)
    {
        See(prop.m_group, prop.name);
    }

    /// <summary>
    /// Adds the name to the in-memory set and persists a Seen key once per item. Later calls for
    /// the same item do nothing.
    /// </summary>
    void See(ItemGroup itemGroup, string ID)
    {
        if (!m_seenItems.ContainsKey(itemGroup))
        {
            m_seenItems.Add(itemGroup, new HashSet<string>());
        }
        if (!m_seenItems[itemGroup].Contains(ID))
        {
            m_seenItems[itemGroup].Add(ID);
            PlayerPrefs.SetInt("Seen." + itemGroup.ToString() + "." + ID, 1);
        }
    }

    /// <summary>
    /// Returns false for items the player does not own. Otherwise it stores the item's list index
    /// on the car and marks the item seen. Particles, the decal update and the final refresh run
    /// only when a local player car exists and the target is CurrentCar. Horns change the index
    /// without particles.
    /// </summary>
    public bool EquipItem(ItemGroup itemGroup, string ID, CarInstanceDefinition car = null)
    {
        if (!HasItem(itemGroup, ID))
        {
            return false;
        }

        if(car == null)
        {
            car = CurrentCar;
        }

        int index   = Find(itemGroup, ID);
        switch (itemGroup)
        {
            case ItemGroup.Wheels:
                {
                    car.m_wheels = index;
                    See(itemGroup, ID);
                    if(Car.LocalPlayerCar != null && car == CurrentCar)
                    {
                        Car.LocalPlayerCar.PlayEquipParticles(m_wheelEquipParticle, ItemGroup.Wheels);
                    }
                }
                break;
            case ItemGroup.Aerials:
                {
                    car.m_aerial = index;
                    See(itemGroup, ID);
                    if (Car.LocalPlayerCar != null && car == CurrentCar)
                    {
                        Car.LocalPlayerCar.PlayEquipParticles(m_aerialEquipParticle, ItemGroup.Aerials);
                    }
                }
                break;
            case ItemGroup.Decals:
                {
                    car.m_decal = index;
                    See(itemGroup, ID);
                    if (Car.LocalPlayerCar != null && car == CurrentCar)
                    {
                        Car.LocalPlayerCar.SetDecal(car.m_decal);
                        Car.LocalPlayerCar.PlayEquipParticles(m_decalEquipParticle, ItemGroup.Decals);
                    }
                }
                break;
            case ItemGroup.Horns:
                {
                    car.m_horn = index;
                    See(itemGroup, ID);
                }
                break;
        }
        if (Car.LocalPlayerCar != null && car == CurrentCar)
        {
            Car.LocalPlayerCar.UpdateFromGarageInfo(CurrentCar);
        }
        return true;
    }

    /// <summary>
    /// Pools unlockable wheels, aerials and decals, excluding horns. It passes an array of them to
    /// Shuffle with a new System.Random and returns the first entry.
    /// </summary>
    public EquipItemProperties Random()
    {
        List<EquipItemProperties> items = new List<EquipItemProperties>();
        foreach(EquipItemProperties item in m_wheelItems)
        {
            if (item.m_unlockable)
            {
                items.Add(item);
            }
        }
        foreach (EquipItemProperties item in m_aerialItems)
        {
            if (item.m_unlockable)
            {
                items.Add(item);
            }
        }
        foreach (EquipItemProperties item in m_decalItems)
        {
            if (item.m_unlockable)
            {
                items.Add(item);
            }
        }

        EquipItemProperties[] result = items.ToArray();

        new System.Random().Shuffle(result);
        return result[0];
    }

    /// <summary>
    /// True unless the item's name is in its group's seen set, so a group with no seen set counts
    /// every item as new.
    /// </summary>
    public bool IsNew(EquipItemProperties item)
    {
        return !(m_seenItems.ContainsKey(item.m_group) && m_seenItems[item.m_group].Contains(item.name));
    }

    /// <summary>
    /// Only aerials and decals are cleared to -1 and recorded in PlayerPrefs. Other groups just
    /// refresh the local car.
    /// </summary>
    public void UnequipItem(ItemGroup itemGroup)
    {
        switch (itemGroup)
        {
            case ItemGroup.Aerials:
                {
                    CurrentCar.m_aerial = -1;
                    PlayerPrefs.SetInt("EquippedAerial", -1);
                }
                break;
            case ItemGroup.Decals:
                {
                    CurrentCar.m_decal = -1;
                    PlayerPrefs.SetInt("EquippedDecal", -1);
                    if (Car.LocalPlayerCar != null)
                    {
                        Car.LocalPlayerCar.SetDecal(CurrentCar.m_decal);
                    }
                }
                break;
        }
        if(Car.LocalPlayerCar != null)
        {
            Car.LocalPlayerCar.UpdateFromGarageInfo(CurrentCar);
        }
    }

    public bool HasItem(EquipItemProperties item)
    {
        return HasItem(item.m_group, item.name);
    }

    /// <summary>
    /// Returns false for a group with no owned entry yet.
    /// </summary>
    public bool HasItem(ItemGroup itemGroup, string ID)
    {
        if (!m_ownedItems.ContainsKey(itemGroup))
        {
            return false;
        }

        return m_ownedItems[itemGroup].Contains(ID);
    }

    /// <summary>
    /// Counts only wheels, aerials and decals; other groups give 0.
    /// </summary>
    public int GetTotalCount(ItemGroup itemGroup)
    {
        switch (itemGroup)
        {
            case ItemGroup.Wheels:          return m_wheelItems.Count;
            case ItemGroup.Aerials:         return m_aerialItems.Count;
            case ItemGroup.Decals:          return m_decalItems.Count;

            default: return 0;
        }
    }

    /// <summary>
    /// Number of distinct owned names in the group, or 0 before any is added.
    /// </summary>
    public int GetUnlockedCount(ItemGroup itemGroup)
    {
        if (!m_ownedItems.ContainsKey(itemGroup))
        {
            return 0; ;
        }
        return m_ownedItems[itemGroup].Count;
    }

    /// <summary>
    /// Searches wheels, aerials, decals, then horns, and the first name match wins. This order
    /// differs from the one FindEquippableItem uses.
    /// </summary>
    public EquipItemProperties FromID(string ID)
    {
        foreach (EquipItemProperties wheel in m_wheelItems)
        {
            if (wheel.name == ID)
            {
                return wheel;
            }
        }
        foreach (EquipItemProperties aerial in m_aerialItems)
        {
            if (aerial.name == ID)
            {
                return aerial;
            }
        }
        foreach (EquipItemProperties decal in m_decalItems)
        {
            if (decal.name == ID)
            {
                return decal;
            }
        }

        foreach (EquipItemProperties horn in m_hornItems)
        {
            if (horn.name == ID)
            {
                return horn;
            }
        }

        return null;
    }

    /// <summary>
    /// Grants by name; an unknown name grants nothing and returns null.
    /// </summary>
    public EquipItemProperties AddItem(string ID)
    {
        EquipItemProperties item = FromID(ID);
        if (item != null)
        {
            AddItem(item);
        }
        return item;
    }

    public void AddItem(EquipItemProperties item)
    {
        AddItem(item.m_group, item.name);
    }

    public void AddItem(ItemGroup itemGroup, string ID)
    {
        // Creates the group's set on first use; the HashSet keeps each name only once.
        if (!m_ownedItems.ContainsKey(itemGroup))
        {
            m_ownedItems.Add(itemGroup, new HashSet<string>());
        }

        if (!m_ownedItems[itemGroup].Contains(ID))
        {
            m_ownedItems[itemGroup].Add(ID);
        }
    }

    /// <summary>
    /// True when the owned count reaches the group's total from GetTotalCount. False for a group
    /// with nothing owned.
    /// </summary>
    public bool HasAllItemGroup(ItemGroup itemGroup)
    {
        if (m_ownedItems.ContainsKey(itemGroup))
        {
            return m_ownedItems[itemGroup].Count >= GetTotalCount(itemGroup);
        }
        
        return false;
    }

    /// <summary>
    /// Windshield tint option. A car's m_windshield indexes m_windshieldColors, and its rarity is
    /// scored through m_pointsWindshield.
    /// </summary>
    [Serializable]
    public class WindshieldColor
    {
        public ComponentRarity  m_rarity;
        public string           m_name;
        public int              m_displayRarityIndex;
        public Color            m_tint = Color.white;
        public Color            m_specular = Color.white;
    }

    /// <summary>
    /// Paint option with its rarity, display index and shading values.
    /// </summary>
    [Serializable]
    public class PaintType
    {
        public ComponentRarity  m_rarity;
        public string           m_name;
        public int              m_displayRarityIndex;
        public Texture2D[]      m_overrideGradients;
        public Color            m_labelColor;
        public Color            m_specColor = Color.white;
        public float            m_specPower = 50;
        public float            m_glossiness = 0.75f;
        public float            m_falloffSpread = 3.5f;
        public float            m_reflectionAmount = 1.5f;
        public float            m_reflectionPower = 0.8f;
    }

    /// <summary>
    /// Points and roll weights for one scoring category, keyed by ComponentRarity, with a separate
    /// None value for empty component slots.
    /// </summary>
    [Serializable]
    public class PointValueValues
    {
        [Header("Points")]
        public int m_pointsNone;
        public int m_pointsCommon;
        public int m_pointsSpecial;
        public int m_pointsRare;

        [Header("Weights")]
        public float m_weightNone;
        public float m_weightCommon = 1;
        public float m_weightSpecial;
        public float m_weightRare;

        /// <summary>
        /// A null rarity means an empty slot and returns m_pointsNone. Values outside the three
        /// cases return 0.
        /// </summary>
        public int GetScore(ComponentRarity? rarity)
        {
            if(rarity == null)
            {
                return m_pointsNone;
            }
            switch (rarity.Value)
            {
                case ComponentRarity.Common     : return m_pointsCommon;
                case ComponentRarity.Special    : return m_pointsSpecial;
                case ComponentRarity.Rare       : return m_pointsRare;
                default: break;
            }
            return 0;
        }

        /// <summary>
        /// Returns four weights with None at index 0. GetWeightsRequired leaves None out and
        /// returns three.
        /// </summary>
        public float[] GetWeightsNonRequired()
        {
            float[] result   = new float[4];
            result[0]        = m_weightNone;
            result[1]        = m_weightCommon;
            result[2]        = m_weightSpecial;
            result[3]        = m_weightRare;
            return result;
        }

        public float[] GetWeightsRequired()
        {
            float[] result   = new float[3];
            result[0]        = m_weightCommon;
            result[1]        = m_weightSpecial;
            result[2]        = m_weightRare;
            return result;
        }

        /// <summary>
        /// Both methods format the same values. ToJSString leaves keys unquoted as a script object
        /// literal, while ToJSQuotedString quotes them so the output is JSON. With 0, 5, 10 and 20
        /// the quoted form gives {"N": 0, "C":5, "S": 10, "R":20}.
        /// </summary>
        public string ToJSString()
        {
            return "{N: " + m_pointsNone + ", C:" + m_pointsCommon + ", S: " + m_pointsSpecial + ", R:" + m_pointsRare + "}";
        }

        public string ToJSQuotedString()
        {
            return "{\"N\": " + m_pointsNone + ", \"C\":" + m_pointsCommon + ", \"S\": " + m_pointsSpecial + ", \"R\":" + m_pointsRare + "}";
        }
    }

    /// <summary>
    /// Scoring tables used by GetPointsForCar. m_pointsComponents holds one entry per component
    /// slot, five by default.
    /// </summary>
    [Serializable]
    public class PointValueList
    {
        public PointValueValues      m_pointsBody           = new PointValueValues();
        public PointValueValues      m_pointsSuspension     = new PointValueValues();
        public PointValueValues[]    m_pointsComponents     = new PointValueValues[5];
        public PointValueValues      m_pointsWindshield     = new PointValueValues();
        public PointValueValues      m_pointsPaint          = new PointValueValues();
    }

    /// <summary>
    /// One owner-count level, with its points, texture and which car rarities allow it.
    /// </summary>
    [Serializable]
    public class OwnerMapItem
    {
        public int          m_points;
        public Texture2D    m_texture;

        [Header("Rarities")]
        public bool         m_allowCommon = true;
        public bool         m_allowSpecial;
        public bool         m_allowRare;
        public bool         m_allowLegendary;
        public float        m_weighting = 1;

        /// <summary>
        /// Joins the allowed letters in the order C, S, R, L and wraps them in double quotes.
        /// Common plus rare gives "CR", and none gives "".
        /// </summary>
        public string GetPermissions()
        {
            string perms = string.Empty;
            if(m_allowCommon)
            {
                perms += "C";
            }
            if(m_allowSpecial)
            {
                perms += "S";
            }
            if(m_allowRare)
            {
                perms += "R";
            }
            if(m_allowLegendary)
            {
                perms += "L";
            }
            return "\"" + perms + "\"";
        }
    }

    /// <summary>
    /// Value tier that CarValueInstance chooses once a car's points reach m_minPoints.
    /// </summary>
    [Serializable]
    public class CarValue
    {
        public int m_minPoints;
        public RarityProperties m_rarityProperties;
        public int m_rarityIndex;
    }
}
