/*
 * Builds a car's visuals from three asynchronous resource loads: shared standard parts (axle,
 * suspension, wheel sets), the chassis and the body, then paints and assembles them. The load
 * methods only start requests. CheckMeshesLoading is polled and finishes the stages strictly in
 * order (standard parts, then chassis, then body), returning false until each is ready. Only then
 * does it run ApplyBRDF and build the axles and springs. ApplyBRDF, SetDecal, SetMaterialSliders
 * and SetDirtiness all write to the single shared m_carPaintMaterial, which the active components
 * also receive in their paint slots. The same partial also runs the shield's spawn and teardown
 * and the damage particle tiers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 0414
#pragma warning disable 0219

public partial class Car : MonoBehaviour {
private void ApplyBRDF()
{
	// Does nothing until the body has loaded and the global bootstrap exists, so it is safe to
	// call early and again later.
	if( m_bodyLoaded == true && Bootstrap.Instance != null )
	{
		int selectedTeam = Team; 
		
		// Check if colour exists
		//
		if( m_meshesColorised == true && 		// Have we been colourised before
			m_meshesColor == GetBottomBRDFColor() )			// Is our current and requested BRDF the same we don't need to do it again 
		{
			return;
		}
		
		// Store colour so we avoid always setting it on the material which might be an instances
		//
		m_meshesColorised = true;
		m_meshesColor = GetBottomBRDFColor();
		
		if ( Bootstrap.Instance.PlayfabManager.DoneTutorial == false && this == LocalPlayerCar) {
			if (Bootstrap.Instance.m_tutorialJoinTeam == -1) {
				selectedTeam = 3;
			}else {
				selectedTeam = Bootstrap.Instance.m_tutorialJoinTeam;
			}
		}
		ApplyMaskingToMaterial( m_carPaintMaterial );
		
		if( m_carDefinition.m_color != -1 )
		{
				// Maps the colour index into the middle of its 1/64-wide band, e.g. index 5 gives
				// 5/64 + 1/128 = 0.0859375.
				m_carPaintMaterial.SetFloat( "_BRDFIndex", ((float)m_carDefinition.m_color/64.0F) + (1.0F/128.0F) );
				
				// Falls back to m_paintTex when the paint entry has no texture of its own.
				if( PropVisual.m_paintInfo[ m_carDefinition.m_color ].m_paintTexture != null )
				{
					m_carPaintMaterial.SetTexture( "_PaintTex", PropVisual.m_paintInfo[ m_carDefinition.m_color ].m_paintTexture );
				} else
				{
					m_carPaintMaterial.SetTexture( "_PaintTex", m_paintTex );
				}
				m_carPaintMaterial.SetFloat( "_AnimateSpeed", PropVisual.m_paintInfo[ m_carDefinition.m_color ].m_animateSpeed );
		} else {
			// With no colour chosen, this gives 127/128, the same value index 63 would produce,
			// and applies paint preset 1.
			m_carPaintMaterial.SetFloat( "_BRDFIndex", 127f/128.0F );
			SetMaterialSliders( 1 );
		}
		
		// BRDF looks for ghost node and setup ghost if it exists
		//
		if( m_ghostObject != null )
		{						
			// sharedMaterials returns a copy of the array, so every slot is overwritten in the
			// copy and the whole array is assigned back.
			Material[] tempMaterials = GetBodyMeshMeshObject().GetChild(0).GetComponent<MeshRenderer>().sharedMaterials;
			for (int i = 0; i < tempMaterials.Length; i++) {
				tempMaterials[i] = m_ghostMaterial;
			}
			GetBodyMeshMeshObject().GetChild(0).GetComponent<MeshRenderer>().sharedMaterials = tempMaterials;
		}
		
		// Apply Material to each wheel
		//
		
		for (CarWheel.Index i  = CarWheel.Index.First; i < CarWheel.Index.Max; i++ )
		{
			// Reading MeshFilter.mesh gives each wheel its own mesh instance, so ColoriseMesh does
			// not touch the shared asset mesh.
			GetWheel(i).Node.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_ghostMaterial;
			ColoriseMesh( GetWheel(i).Node.transform.GetChild(0).GetComponent<MeshFilter>().mesh );
		}
		// The axles must exist before the lines below index m_axles. CheckMeshesLoading calls
		// ApplyBRDF before its own EnsureAxlesAndSuspension call.
		EnsureAxlesAndSuspension();
		// Apply Material to each axle
		//
		
		m_axles[ 0 ].GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_ghostMaterial;
		ColoriseMesh( m_axles[ 0 ].GetChild(0).GetComponent<MeshFilter>().mesh );
		
		m_axles[ 1 ].GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_ghostMaterial;
		ColoriseMesh( m_axles[ 1 ].GetChild(0).GetComponent<MeshFilter>().mesh );

		SetDecal( m_carDefinition.m_decal );
		// BRDF Other parts
		
		for( int i=0; i<ComponentCountActive; i++ )
		{
			Transform component = null;
			// A component's mesh is either on the node itself, when it has no children, or on its
			// first child. Nodes matching neither rule are left alone.
			if ( ComponentActive(i).childCount == 0 && ComponentActive(i).GetComponent<MeshRenderer>()!=null ) {
                 component = ComponentActive(i).transform;
			}else if (ComponentActive(i).childCount != 0 && ComponentActive(i).GetChild(0).GetComponent<MeshRenderer>() != null) {
				component = ComponentActive (i).GetChild (0);		
			}
			if( component != null )
			{
				Material[] materials = null;
				
				materials = component.GetComponent<MeshRenderer>().sharedMaterials;
				
				for( int m=0; m<materials.Length; m++ )
				{
					// Prefix match, so every slot whose material name begins with CarPaint is
					// swapped for the shared paint material. Other slots are kept.
					if( materials[m].name.StartsWith( "CarPaint" ) == true )
					{
						materials[m] = m_carPaintMaterial;
					}
				}
				
				component.GetComponent<MeshRenderer>().sharedMaterials = materials;
			}
		}
	}
}

public void SetDecal( int decal )
{
        // The index is stored before the early returns, so it is kept even when the body or
        // bootstrap is not ready yet.
        m_decalIndex = decal;
        if (m_bodyNode == null)
                return;
        if (Bootstrap.Instance == null) {
                return;
        }

        // -1 or an index at or past the end of the decal list clears the decal texture and turns
        // the DECALS shader keyword off.
        if (decal == -1 || decal >= Bootstrap.Instance.InventoryManager.GetItemList (InventoryManager.ItemGroup.Decals).Count) {
                m_carPaintMaterial.SetTexture ("_MainTex", null);
                m_carPaintMaterial.DisableKeyword ("DECALS");
        } else {
                m_carPaintMaterial.SetTexture ("_MainTex", Bootstrap.Instance.InventoryManager.GetItemList (InventoryManager.ItemGroup.Decals) [decal].Texture);
                m_carPaintMaterial.SetColor ("_MainTint", Bootstrap.Instance.InventoryManager.GetItemList (InventoryManager.ItemGroup.Decals) [decal].m_decalColor);
                m_carPaintMaterial.EnableKeyword ("DECALS");
        }
}

public void SetMaterialSliders( int sliders )
{
	if( Bootstrap.Instance == null )
		return;
	// Looks up a preset from the inventory's paint types and forwards its six values to the
	// overload below.
	InventoryManager.PaintType paintType = Bootstrap.Instance.InventoryManager.m_paintTypes[ sliders ];
	
	SetMaterialSliders( paintType.m_specColor, paintType.m_specPower, paintType.m_glossiness, paintType.m_falloffSpread, paintType.m_reflectionAmount, paintType.m_reflectionPower );
}

public Material GetMaterial( string name )
{
	// Returns the first body material whose name starts with the given prefix, or null if none
	// does.
	Material[] materials = GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;
		
	for( int m=0; m<materials.Length; m++ )
	{
		
		if( materials[m].name.StartsWith( name ) == true )
		{
			return materials[m];
		}
	}
	return null;
}

public int GetMaterialIndex( string name )
{
	// Same prefix search as GetMaterial, but returns the slot index, or -1 when nothing matches.
	Material[] materials = GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;
		
	for( int m=0; m<materials.Length; m++ )
	{		
		if( materials[m].name.StartsWith( name ) == true )
		{
			return m;
		}
	}
	return -1;
}

public void ReplaceMaterial( string name, Material m )
{
	// Every matching slot is replaced, not just the first. The edited copy must be written back
	// for the change to take effect.
	Material[] materials = GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;
		
	for( int i=0; i<materials.Length; i++ )
	{
		
		if( materials[i].name.StartsWith( name ) == true )
		{
			materials[i] = m;
		}
	}
	
	GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials = materials;
}


public void SetMaterialSliders( Color specColor, float specPower, float glossiness, float falloffSpread, float reflectionAmount, float reflectionPower )
{
	// Ignored until the body is loaded and a windshield material exists, so presets sent earlier
	// are dropped rather than queued.
	if( m_bodyLoaded == false || m_windshieldMaterial == null )
	{
		return;
	}
	
	m_carPaintMaterial.SetColor("_SpecularColor", specColor);
	m_carPaintMaterial.SetFloat("_SpecPower", specPower);
	m_carPaintMaterial.SetFloat("_Glossiness", glossiness);
	m_carPaintMaterial.SetFloat("_FalloffPower", falloffSpread);
	m_carPaintMaterial.SetFloat("_ReflAmount", reflectionAmount);
	m_carPaintMaterial.SetFloat("_ReflPower", reflectionPower);
}

public void SetDirtiness( Texture2D dirt )
{
	if( m_bodyLoaded == false )
	{
		return;
	}
	
	// A null texture clears the dirt map and disables the DIRTINESS keyword, so the shader path is
	// off rather than sampling nothing.
	if( dirt == null )
	{
		m_carPaintMaterial.SetTexture( "_Dirtiness", null );
		m_carPaintMaterial.DisableKeyword ("DIRTINESS");
	} else
	{
		m_carPaintMaterial.SetTexture( "_Dirtiness", dirt );
		m_carPaintMaterial.EnableKeyword ("DIRTINESS");
	}
}

public void SetWindshieldColor( int index )
{
	if( Bootstrap.Instance == null )
		return;
	
	// The index goes straight into the inventory's windshield colour table, which supplies both
	// tint and specular.
	InventoryManager.WindshieldColor colorDefinition = Bootstrap.Instance.InventoryManager.m_windshieldColors[ index ];

	SetWindshieldColor( colorDefinition.m_tint, colorDefinition.m_specular );
}

public void SetWindshieldColor( Color color, Color specular )
{
	if( m_bodyLoaded == false )
	{
		return;
	}
	
	m_windshieldMaterial.SetColor( "_MainTint", color );
	m_windshieldMaterial.SetColor( "_SpecularColor", specular );
}

public void SetPlayEffectOnLand( Transform effect )
{
	m_playEffectOnLand = effect;
}

public void ConsiderMeshForEmergency( MeshRenderer renderer, Material material )
{
	// Records only the first material slot on the renderer that matches, then stops.
	for ( int i = 0; i < renderer.sharedMaterials.Length; ++i ) {
		if ( renderer.sharedMaterials[ i ] == material ) {
			m_emergencyLights.Add( renderer, i );
			return;
		}
	}
}

public void LoadChassis( string path )
{
	// Reloading is reported as an error but still goes ahead. The flag is reset and a fresh
	// request replaces the old one.
	if ( m_chassisLoaded ) {
		Debug.LogError( "Chassis reloading not supported yet!" );
	}

	m_chassisLoaded = false;
	m_chassisName = path;
	
	m_chassisLoadRequest = Resources.LoadAsync<Transform>( path );	
}

public void LoadBody( string path )
{		
	m_bodyLoaded = false;
	m_bodyName = path;
	
	m_bodyLoadRequest = Resources.LoadAsync<Transform>( path );
}

public void LoadStandardParts()
{
	// All three requests must finish before CheckStandardPartLoading accepts any of them.
	m_carStandardPartsRequest = Resources.LoadAsync<Transform>( "CarModels/StandardCarParts" );
	m_wheelPartsRequest = Resources.LoadAsync<Transform>( "CarModels/Wheels");
	m_monsterWheelPartsRequest = Resources.LoadAsync<Transform>( "CarModels/Wheels_Monster");
}

private Transform FindNodeInChassis( string name )
{		
	// Logs which node and mesh were missing and still returns null. Callers that dereference the
	// result depend on the asset having the node.
	Transform result = m_chassisNode.FindChild( name );
	if ( result == null ) {
		Debug.LogError( "Could not find " + name + " in mesh " + m_chassisName );
	}

	return result;
}

private Transform FindNodeInBody( string name )
{		
	Transform result = m_bodyNode.FindChild( name );
	if ( result == null ) {
		Debug.LogError( "Could not find " + name + " in mesh " + m_bodyName );
	}

	return result;
}

private void SetShadowMode( MeshRenderer mr )
{
	if ( mr == null ) {
		return;
	}

	// Renderers named with the Shadow_ prefix only cast shadows and are not drawn. All others draw
	// but cast no shadow.
	if ( !mr.gameObject.name.StartsWith( "Shadow_" ) ) {
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
	} else {
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
	}
}

public void QueueShield()
{
	m_pendingShield = true;
}

public void DeployShield( float time = 30.0f )
{
	// A shield that is already up is destroyed and replaced, which restarts the warm-up animation.
	if ( m_shieldInstance != null ) {
		UnityEngine.Object.Destroy( m_shieldInstance.gameObject );
	}

	// Registers a depth-texture user on the game camera. DestroyShield removes one when it tears a
	// live shield down.
	Game.Instance.Camera.AddDepthTextureUser();

	m_shieldInstance = UnityEngine.Object.Instantiate( m_shieldPrefab );
	m_shieldInstance.GetComponent<Animator>().SetTrigger( "WarmUp" );
	// Without a weapon node, the instance keeps the position and rotation it was instantiated
	// with.
	if ( m_weaponNode != null ) m_shieldInstance.transform.position = m_weaponNode.transform.position + m_shieldPrefab.transform.position;
	if ( m_weaponNode != null ) m_shieldInstance.transform.rotation = m_weaponNode.transform.rotation;

	// Only the local player's car starts the timer here. HasShield reads that timer, so for other
	// cars it depends on whatever else sets m_shieldTimer.
	if ( this == LocalPlayerCar ) {
		m_shieldTimer = time;
	}

	m_propAudio.m_shieldLoopAudioLink.PlayLoop( transform, ref m_shieldLoopLink );
}

/// <summary>
/// Any non-zero timer counts as shielded, including negative values.
/// </summary>
public bool HasShield { get { return m_shieldTimer != 0.0f; } }

private void DestroyShield()
{
	if ( m_shieldInstance != null ) {
		if ( Game.Instance != null && Game.Instance.Camera != null )
		{
			Game.Instance.Camera.RemoveDepthTextureUser();
		}

		// Instead of destroying the instance at once, it triggers the End animation and attaches a
		// SelfDestroy component with m_time 2.5. The field is then cleared so a new shield can be
		// deployed.
		m_shieldInstance.GetComponent<Animator>().SetTrigger( "End" );
		
		var instance = m_shieldInstance.gameObject.AddComponent<SelfDestroy>();
		instance.m_time = 2.5f;	

		m_shieldInstance = null;

		m_shieldLoopLink.Stop();
		m_propAudio.m_shieldEndAudioLink.Play( transform, false );
	}
}

private bool CheckMeshesLoading()
{		
	// Each stage is skipped once its result exists, so repeated polls only wait on the stage still
	// pending.
	if ( m_carStandardParts == null ) {
		if ( !CheckStandardPartLoading() ) {
			return false;
		}
	}

	if ( !m_chassisLoaded ) {
		if ( !CheckChassisLoading() ) {
			return false;
		}
	}
	
	if( !m_bodyLoaded ) {
		if ( !CheckBodyLoading() ) {
			return false;
		}
	}
	
	// By this point the chassis wheel nodes and the standard axle and suspension prefabs exist,
	// which ApplyBRDF and the axle setup need.
	ApplyBRDF();
	
	EnsureAxlesAndSuspension();
	
	m_meshesLoaded = true;
	
	return true;
}

private void EnsureAxlesAndSuspension() {
	
	// Axles are built once, lazily. A non-null array means they already exist, so later calls from
	// ApplyBRDF do nothing here.
	if ( m_axles == null )
	{
		m_axles = new Transform[ 2 ];
        Vector3 pos;
        Quaternion rot;

        // The back axle is placed and oriented between the back-left and back-right wheel nodes,
        // and parented to the chassis.
        MathExtensions.GetOrientationBetweenTwoPoints(GetWheel(CarWheel.Index.BackLeft).NodePosition, GetWheel(CarWheel.Index.BackRight).NodePosition, out pos, out rot);
        m_axles[0] = Instantiate(m_carStandardPartsAxle, pos, rot, m_chassisNode);
		m_axles[ 0 ].name = "Axle (back)";
		SetShadowMode( m_axles[ 0 ].GetComponent<MeshRenderer>() );
		
		// A copy of each axle is added as its child named Ghost, keeping its world pose. Masked UI
		// cars hide it.
		GameObject ghostAxle = Instantiate( m_axles[ 0 ].gameObject, m_axles[ 0 ], true );
		ghostAxle.name = "Ghost";
		if ( ForMaskedUIList ) {
			ghostAxle.SetActive( false );
		}

        // The front axle spans the First and FrontRight wheel indices, which the chassis loader
        // binds to the front-left and front-right wheel nodes.
        MathExtensions.GetOrientationBetweenTwoPoints(GetWheel(CarWheel.Index.First).NodePosition, GetWheel(CarWheel.Index.FrontRight).NodePosition, out pos, out rot);
        m_axles[ 1 ] = Instantiate( m_carStandardPartsAxle, pos, rot, m_chassisNode );
		m_axles[ 1 ].name = "Axle (front)";
		SetShadowMode( m_axles[ 1 ].GetComponent<MeshRenderer>() );

		ghostAxle = Instantiate( m_axles[ 1 ].gameObject, m_axles[ 1 ], true );
		ghostAxle.name = "Ghost";
		if ( ForMaskedUIList ) {
			ghostAxle.SetActive( false );
		}

		if ( ForMaskedUIList ) {
			// Reading .material creates a per-renderer material instance, so masking affects only
			// this car's axles.
			ApplyMaskingToMaterial( m_axles[ 0 ].GetComponent<MeshRenderer>().material );
			ApplyMaskingToMaterial( m_axles[ 1 ].GetComponent<MeshRenderer>().material );
		}
	}
	
	if ( m_suspension == null )
	{
		m_suspension = new Transform[ 4 ];
		for ( CarWheel.Index wheelIndex = CarWheel.Index.First; wheelIndex < CarWheel.Index.Max; wheelIndex++ )
		{
			Vector3 end;
			Quaternion rot;

			// Each spring starts at the wheel position pushed sideways along the wheel's right
			// vector by the configured offset, and runs to that wheel's suspension anchor.
			Vector3 wheelOffsetPosition = GetWheel(wheelIndex).NodePosition + GetWheel(wheelIndex).NodeRight * m_propVisual.m_suspensionSpringOffset;

			MathExtensions.GetOrientationBetweenTwoPoints(wheelOffsetPosition, m_suspensionVisual[(int)wheelIndex].position, out end, out rot);

			m_suspension[(int)wheelIndex] = Instantiate(m_carStandardPartsSuspension, end, rot, m_chassisNode);
			m_suspension[(int)wheelIndex].name = "Suspension (" + wheelIndex.ToString() + ")";

			Vector3 localScale = m_suspension[(int)wheelIndex].localScale;
			// Only local z is stretched, to 0.8 of the span: a 0.5 unit gap gives a z scale of
			// 0.4.
			localScale.z = Vector3.Distance(m_suspensionVisual[(int)wheelIndex].position, wheelOffsetPosition) * 0.8f;
			m_suspension[(int)wheelIndex].localScale = localScale;

			SetShadowMode(m_suspension[(int)wheelIndex].GetComponent<MeshRenderer>());

			if ( ForMaskedUIList ) {
				ApplyMaskingToMaterial( m_suspension[(int)wheelIndex].GetComponent<MeshRenderer>().material );
			}
		}
	}
}

private void UpdateUpgradePFX()
{
	// The armour timeout counts toward zero every update, and the armour effect shows only while
	// it is non-zero.
	MathExtensions.TimerTowardsZero( ref m_armourTimeout );

	if ( HasUpgradeInSlot( Upgrade.UpgradeFunction.Slot.Regen ) )
	{
		// Regen effects show only while healing and alive.
		SetPFXEnabled( Upgrade.UpgradeFunction.Slot.Regen, m_healing && !m_dead );
	}

	if ( HasUpgradeInSlot( Upgrade.UpgradeFunction.Slot.Armour ) )
	{
		SetPFXEnabled( Upgrade.UpgradeFunction.Slot.Armour, m_armourTimeout != 0.0f );
	}
}

private bool CheckStandardPartLoading()
{
    if (m_carStandardPartsRequest == null) {
		return false;
	}

	if ( m_carStandardPartsRequest.isDone && m_wheelPartsRequest.isDone && m_monsterWheelPartsRequest.isDone )
	{
		m_carStandardParts = m_carStandardPartsRequest.asset as Transform;
		m_carStandardPartsAxle = m_carStandardParts.FindChild( "Axle" );
		m_carStandardPartsSuspension = m_carStandardParts.FindChild( "Suspension" );
		
		Transform wheelObj = m_wheelPartsRequest.asset as Transform;
		// Each child of the loaded wheel asset becomes one wheel prefab, kept in child order. The
		// monster wheel set is built the same way.
		m_wheelParts = new Transform[ wheelObj.childCount ];
		for ( var index = 0; index < m_wheelParts.Length; ++index ) {
			m_wheelParts[ index ] = wheelObj.GetChild( index );
		}

		wheelObj = m_monsterWheelPartsRequest.asset as Transform;
		m_monsterWheelParts = new Transform[ wheelObj.childCount ];
		for ( var index = 0; index < m_monsterWheelParts.Length; ++index ) {
			m_monsterWheelParts[ index ] = wheelObj.GetChild( index );
		}
	} else {
		return false;
	}

	return true;
}

public Mesh ShadowMesh { get { return m_shadowMesh; } }

private bool CheckChassisLoading()
{
	if ( m_chassisLoadRequest == null ) {
		return false;
	}

	if ( m_chassisLoadRequest.isDone )
	{
		// Marked loaded before the node lookups, so a missing node is logged but this stage is not
		// retried.
		m_chassisLoaded = true;

		var asset = m_chassisLoadRequest.asset as Transform;

        m_chassisNode = Instantiate(asset);
        // GetComponentsInChildren also includes the root, so every renderer in the chassis gets
        // the Shadow_ naming rule.
        SetShadowMode (m_chassisNode.GetComponent<MeshRenderer> ());

        foreach (MeshRenderer renderer in m_chassisNode.gameObject.GetComponentsInChildren<MeshRenderer>()) {
            SetShadowMode(renderer);
        }

        // Passing false keeps the prefab's local pose relative to the car instead of its world
        // pose.
        m_chassisNode.SetParent (transform, false);
         
		// Uses the text after the last '/': "CarModels/Van" gives "Chassis (Van)". A path with no
		// slash gives LastIndexOf -1, so the whole path is used.
		m_chassisNode.name = "Chassis (" + m_chassisName.Substring( m_chassisName.LastIndexOf( '/' ) + 1 ) + ")";

		m_targetRing.transform.SetParent( m_chassisNode, true );
		m_targetRing.GetComponent<TargetRingNewAnimations>().m_arrow.transform.SetParent( m_chassisNode, true );

		m_rotationNode = FindNodeInChassis( "DiffNode" );
		m_weaponNode = FindNodeInChassis( "Weapon" );
		m_damageNode = FindNodeInChassis( "Damage" );

		// The damage effects' shared parent is moved onto the chassis Damage node and centred on
		// it.
		m_damageVisualEffects[ 0 ].transform.parent.SetParent( m_damageNode, true );
		m_damageVisualEffects[ 0 ].transform.parent.localPosition = Vector3.zero;
		
		// Binds each wheel slot to its wheel, skid and shadow nodes by fixed names in the chassis.
		GetWheel( CarWheel.Index.First ).SetNodes( FindNodeInChassis( "WheelFrontL" ), FindNodeInChassis( "WheelFrontSkidL" ), FindNodeInChassis( "Shadow_WheelFrontL" ) );
		GetWheel( CarWheel.Index.FrontRight ).SetNodes( FindNodeInChassis( "WheelFrontR" ), FindNodeInChassis( "WheelFrontSkidR" ), FindNodeInChassis( "Shadow_WheelFrontR" ) );
		GetWheel( CarWheel.Index.BackLeft ).SetNodes( FindNodeInChassis( "WheelBackL" ), FindNodeInChassis( "WheelBackSkidL" ), FindNodeInChassis( "Shadow_WheelBackL" ) );
		GetWheel( CarWheel.Index.BackRight ).SetNodes( FindNodeInChassis( "WheelBackR" ), FindNodeInChassis( "WheelBackSkidR" ), FindNodeInChassis( "Shadow_WheelBackR" ) );

        m_shadowMesh = FindNodeInChassis( "Shadow_Body" ).GetComponent<MeshFilter>().sharedMesh;
		if ( ForMaskedUIList ) {
			FindNodeInChassis( "Shadow_Body" ).gameObject.SetActive( false );
		}

		m_brakeLightNodeL = FindNodeInChassis( "BrakeLightL" );
		m_brakeLightNodeR = FindNodeInChassis( "BrakeLightR" );

		// The wheel nodes exist only from here on, so the stored wheel choice can be applied now.
		SetWheels( m_wheelIndex );
		
		if ( m_disabledForROI ) {
			m_chassisNode.gameObject.SetActive( false );
		}
	} else {
		return false;
	}

	return true;
}


public void InstantRemoveHealthEffects()
{
    foreach (GameObject damagedEffects in m_damageVisualEffects)
        damagedEffects.SetActive(false);
}

public Transform WeaponNode
{
	get 
	{
		return m_weaponNode;
	}
}

public Collider BodyMeshCollider
{
	get 
	{
			return m_meshBodyCollider;

	}
}


public Transform BodyMeshColliderHome
{
	get 
	{
		return m_meshBodyColliderHome;

	}
}

public Transform Body 
{
	get 
	{
		return m_bodyNode;
	}
}

public int ComponentCountTotal
{
	get
	{
		return m_components.Length;
	}
}

public int ComponentCountActive
{
	get
	{
		int result = 0;

		// Counts non-null entries that have a node. ComponentActive uses the same rule, so indices
		// 0 to count-1 are valid there.
		foreach ( var obj in m_components ) {
			if ( obj == null ) {
				continue;
			}

			if( obj.m_node != null )
			{
				result++;
			}
		}

		return result;
	}
}


public Transform Component( int index )
{
	// Only the upper bound is checked. Past the end, or for an empty slot, the result is null.
	if ( index >= m_components.Length ) {
		return null;
	}

	if ( m_components[ index ] == null ) {
		return null;
	}

	return m_components[ index ].m_node;
}

public Vector3 ComponentCenter( int index )
{
	if ( index >= m_components.Length ) {
		return Vector3.zero;
	}

	if ( m_components[ index ] == null ) {
		return Vector3.zero;
	}

	if ( m_components[ index ].m_node == null ) {
		return Vector3.zero;
	}

	// Uses the same mesh lookup as ApplyBRDF and returns the renderer's world-space bounds centre,
	// or zero when none is found.
	if ( m_components[ index ].m_node.transform.childCount == 0 && m_components[ index ].m_node.transform.GetComponent<MeshRenderer>() != null ) {
		return m_components[ index ].m_node.transform.GetComponent<MeshRenderer>().bounds.center;
	}else if( m_components[ index ].m_node.transform.childCount != 0 && m_components[ index ].m_node.transform.GetChild(0).GetComponent<MeshRenderer>() != null ) {
		return m_components[ index ].m_node.transform.GetChild(0).GetComponent<MeshRenderer>().bounds.center;
	}
	return Vector3.zero;
}

public Transform ComponentActive( int index )
{
	int activeIndex = 0;

	// Returns the index-th entry that has a node, skipping empty slots, so active indices shift
	// when components are removed.
	for ( int i = 0; i < m_components.Length; ++i ) {
		if ( m_components[ i ] == null ) {
			continue;
		}

		if( m_components[ i ].m_node != null )
		{
			if ( index == activeIndex ) {
				return m_components[ i ].m_node;
			}
			
			activeIndex++;
		}
	}
	return null;
}

public Transform SuspensionSpring( int index )
{
	// Slots are filled by EnsureAxlesAndSuspension, one per wheel index.
	return m_suspension[ index ];
}

public Transform FrontAxle()
{
	// Slot 1 is the front axle and slot 0 the back, as built in EnsureAxlesAndSuspension.
	return m_axles[ 1 ];
}

public Transform BackAxle()
{
	return m_axles[ 0 ];
}

public void UpdateDamageVisual()
{
	// Runs only when the networked health has changed since the last visual update.
	if(m_networkCurrentHealth == m_networkDesiredHealth)
		return;

	// Effect slots are indexed as 2 minus health: health 1 uses slot 1 and health 0 uses slot 2.
	// The old tier is stopped first.
	if ( m_networkCurrentHealth != (int)HealthValue.Full ) {
		m_damageVisualEffects[ 2 - m_networkCurrentHealth ].GetComponent<ParticleSystem>().Stop();
    	// EmissionModule is a struct, but setting enabled on the copy still writes through to the
    	// particle system.
    	ParticleSystem.EmissionModule emission = m_damageVisualEffects[ 2 - m_networkCurrentHealth ].GetComponent<ParticleSystem>().emission;
			emission.enabled = false;
		foreach ( ParticleSystem pfx in m_damageVisualEffects[ 2 - m_networkCurrentHealth ].GetComponentsInChildren<ParticleSystem>() ) {
			pfx.Stop();
			emission = pfx.emission;
			emission.enabled = false;
		}
	}

	// The current value is updated before the new tier starts, so the next call stops this tier.
	m_networkCurrentHealth = m_networkDesiredHealth;
	
	if ( m_networkDesiredHealth != (int)HealthValue.Full ) {
		m_damageVisualEffects[ 2 - m_networkDesiredHealth ].SetActive( true );
        ParticleSystem.EmissionModule emission = m_damageVisualEffects[ 2 - m_networkDesiredHealth ].GetComponent<ParticleSystem>().emission;
        emission.enabled = true;
		m_damageVisualEffects[ 2 - m_networkDesiredHealth ].GetComponent<ParticleSystem>().Play();
		foreach ( ParticleSystem pfx in m_damageVisualEffects[ 2 - m_networkDesiredHealth ].GetComponentsInChildren<ParticleSystem>() ) {
            emission = pfx.emission;
            emission.enabled = true;
            pfx.Play();
		}
		
		// At health 0, sparks are spawned on the chosen wheel's node, provided that wheel and its
		// node exist.
		if ( m_networkDesiredHealth == 0 && GetWheel(GetCurrentWheelSparksNode()) != null && GetWheel(GetCurrentWheelSparksNode()).Node != null )
		{
			m_wheelSparks = Instantiate( m_propVisual.m_wheelDamageEffect, GetWheel(GetCurrentWheelSparksNode()).Node );
			m_wheelSparks.localPosition = Vector3.zero;
			m_wheelSparks.localRotation = Quaternion.identity;
		}
	}
	
	// Any health other than 0 removes the wheel sparks.
	if ( m_networkDesiredHealth != 0 && m_wheelSparks != null ) {
		UnityEngine.Object.Destroy( m_wheelSparks.gameObject );
		m_wheelSparks = null;
	}
}

public void RegisterHitEffect( Transform effect )
{
	m_registeredHitEffects.Add( effect );
}

public void UnregisterHitEffect( Transform effect )
{
	m_registeredHitEffects.Remove( effect );
}

public Transform GetBodyMeshMeshObject()
{
	// The renderable body mesh is the first child, or the body node itself when it has no
	// children.
	if ( m_bodyNode.childCount == 0 ) {
		return m_bodyNode;
	}

	return m_bodyNode.GetChild( 0 );
}
}
