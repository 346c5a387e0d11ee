/*
 * Assembles a car's visible model from the make-and-model data and the garage definition: body and
 * component prefabs are loaded asynchronously, then attached to the loaded chassis.
 * UpdateFromGarageInfo starts body, wheel and component loads through LoadBody, SetWheels and
 * LoadComponent, while CheckBodyLoading and CheckComponentLoading are polled until their requests
 * finish and then finish the setup. A component is either merged into the body mesh, submesh by
 * submesh by matching material names, or instantiated whole under the body node. A single-submesh
 * "Ghost" copy of the body, tinted one flat colour, is grown alongside it. Direct children of the
 * body node are kept shifted by the chassis "Body" node's local position, which every swap must
 * undo and redo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class Car : MonoBehaviour {
    /// <summary>
    /// Returns true only on the call where both the chassis and body requests are done and the body
    /// was built, and false while either is pending or when no body was ever requested. Everything
    /// after the old-body teardown assumes the chassis nodes exist, which is why both requests must
    /// be done first.
    /// </summary>
    private bool CheckBodyLoading() {
        if (m_bodyLoadRequest == null) {
            return false;
        }
        if (m_chassisLoadRequest.isDone && m_bodyLoadRequest.isDone) {
            //destroy previous body if there was one
            if (m_bodyNode != null) {
                // Undoes the shift of the previous body's children by the chassis Body offset,
                // applied at the end of the last load. Without it, nodes handed back to the
                // chassis would keep the shifted positions and drift on every body swap.
                Vector3 chassisBodyNodeOffset = FindNodeInChassis("Body").localPosition;
                //push all the children of the body down since they are at sensitive positions for later branches off the node
                for (int i = 0; i < m_bodyNode.childCount; i++) {
                    m_bodyNode.GetChild(i).localPosition += chassisBodyNodeOffset;
                }
                //unparented nodes from the body should be attached back to the chassis so they don't disappear with the body
                m_brakeLightNodeL.SetParent(m_chassisNode, false);
                m_brakeLightNodeR.SetParent(m_chassisNode, false);
                m_weaponNode.SetParent(m_chassisNode, false);
                FindNodeInBody("Shadow_Body").SetParent(m_chassisNode, true);
                m_suspensionVisual[0].SetParent(m_chassisNode, false);
                m_suspensionVisual[3].SetParent(m_chassisNode, false);
                FindNodeInBody("SuspensionFrontLeft").SetParent(m_chassisNode, false);
                FindNodeInBody("SuspensionBackRight").SetParent(m_chassisNode, false);
                //the aerial node is here because it has associated mesh renders
                m_aerialBase.transform.SetParent(this.gameObject.transform, true);
                FindNodeInBody("Aerial").SetParent(m_chassisNode, false);
                FindNodeInBody("Damage").SetParent(m_chassisNode, false);

                //attach all of the components to the chassis
                foreach (ComponentWrapper instance in m_components) {
                    if (instance != null && instance.m_node != null) {
                        instance.m_node.SetParent(m_chassisNode, false);
                    }
                }

                // Only nodes moved out above survive; anything else still under the old body node
                // is destroyed with it.
                Destroy(m_bodyNode.gameObject);
            }
            m_bodyLoaded = true;

            // The new body is parented to the chassis root without keeping world position, so the
            // prefab's own local position becomes its offset from the chassis.
            Transform resource = m_bodyLoadRequest.asset as Transform;
            m_bodyNode = UnityEngine.Object.Instantiate(resource, m_chassisNode, false);
            m_bodyNode.gameObject.layer = Layers.Car;
            m_meshBodyColliderHome = m_bodyNode;

            MeshRenderer[] emergencyCheck = m_bodyNode.transform.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer renderer in emergencyCheck) {
                ConsiderMeshForEmergency(renderer, Bootstrap.Instance.InventoryManager.m_emergencyMaterial);
            }
            m_meshBodyCollider = GetComponent<BoxCollider>();
            SetShadowMode(m_bodyNode.GetComponent<MeshRenderer>());
            foreach (MeshRenderer r in m_bodyNode.gameObject.GetComponentsInChildren<MeshRenderer>())
            {
                SetShadowMode(r);
            }
            GetBodyMeshMeshObject().GetComponent<MeshRenderer>().receiveShadows = false;
            m_bodyRenderer = GetBodyMeshMeshObject().GetComponent<MeshRenderer>();
            // Keeps only the text after the last '/', so "a/b/c" gives "Body (c)"; with no '/'
            // LastIndexOf gives -1 and the whole name is used.
            m_bodyNode.name = "Body (" + m_bodyName.Substring(m_bodyName.LastIndexOf('/') + 1) + ")"; //for sanity in editor
            Material[] mats = GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;
            // CarPaint and CarWindshield slots get per-car material copies kept in fields so paint
            // and windshield changes touch only this car. When more than one slot matches, each
            // gets its own copy and the field keeps the last one. Other slots are copied only for
            // UI, so masking never edits the shared asset.
            for (int i = 0; i < mats.Length; i++) {
                if (mats[i].name.StartsWith("CarPaint")) {
                    m_carPaintMaterial = new Material(mats[i]);
                    ApplyMaskingToMaterial(m_carPaintMaterial);
                    mats[i] = m_carPaintMaterial;
                    
                }
                else if (mats[i].name.StartsWith("CarWindshield")) {
                    m_windshieldMaterial = new Material(mats[i]);
                    ApplyMaskingToMaterial(m_windshieldMaterial);
                    mats[i] = m_windshieldMaterial;
                    
                }
                else if (ForUI == true) {
                    Material newMat = new Material(mats[i]);
                    ApplyMaskingToMaterial(newMat);
                    mats[i] = newMat;
                }
            }
            // sharedMaterials returns a copy of the array, so the edited array must be assigned
            // back for the replacements to take effect.
            GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials = mats;

            //cache off existing offset of body and move newly loaded one on top of it so it doesn't reset the car's offset from its wheels
            Transform chassisBodyNode = FindNodeInChassis("Body");
            Vector3 chassisBodyPos = chassisBodyNode.localPosition;
            // Taken before the car's nodes are reparented and reduced at the end of the suspension
            // setup by the mean of the four suspension points.
            m_initialBodyOffset = m_bodyNode.transform.localPosition;
            m_brakeLightNodeL.SetParent(m_bodyNode, true);
            m_brakeLightNodeR.SetParent(m_bodyNode, true);
            m_weaponNode.SetParent(m_bodyNode, true);
            Transform chassisSuspensionFrontLeft = FindNodeInChassis("SuspensionFrontLeft");
            Transform chassisSuspensionBackRight = FindNodeInChassis("SuspensionBackRight");
            chassisSuspensionFrontLeft.SetParent(m_bodyNode, true);
            chassisSuspensionBackRight.SetParent(m_bodyNode, true);
            m_damageNode.SetParent(m_bodyNode, true);
            FindNodeInChassis("Shadow_Body").SetParent(m_bodyNode, true);
            //also put this on the body node so the aerial can rotate with the body to account for any weirdness
            FindNodeInChassis("Aerial").SetParent(m_bodyNode, false);
            m_aerialBase.transform.SetParent(m_bodyNode, false);
            // An m_aerial of -1 means no aerial: the base is hidden and no topper mesh is set.
            m_aerialBase.gameObject.SetActive(m_carDefinition.m_aerial != -1);
            if (m_carDefinition.m_aerial != -1) {
                if (Bootstrap.Instance != null) {
                    // Indices past the end of the aerials list leave the topper mesh unchanged,
                    // though the base stays active.
                    if (m_carDefinition.m_aerial < Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials).Count) {
                        m_aerialTopper.sharedMesh = Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials)[m_carDefinition.m_aerial].m_mesh;
                        if (ForMaskedUIList == true) {                            
                            // Masked UI lists need the aerial's two segment meshes and topper
                            // drawn with the masked material, like the rest of the car.
                            m_aerialBase.GetComponent<aerialBase>().m_segments[0].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                            m_aerialBase.GetComponent<aerialBase>().m_segments[1].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                            m_aerialTopper.transform.GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                        }                        
                    }
                }
            }
            
            // Snaps the aerial base to the body's Aerial node, which was just moved under the new
            // body.
            m_aerialBase.transform.position = FindNodeInBody("Aerial").transform.position;
            // Builds four edge points from the two marker corners. Left takes x from front-left
            // and right takes x from back-right. Front takes z from front-left and back takes z
            // from back-right. The remaining axes come from MathExtensions.Average of both
            // corners.
            m_suspensionLeft = new Vector3(chassisSuspensionFrontLeft.localPosition.x, MathExtensions.Average(chassisSuspensionBackRight.localPosition.y, chassisSuspensionFrontLeft.localPosition.y), MathExtensions.Average(chassisSuspensionBackRight.localPosition.z, chassisSuspensionFrontLeft.localPosition.z));
            m_suspensionRight = new Vector3(chassisSuspensionBackRight.localPosition.x, MathExtensions.Average(chassisSuspensionBackRight.localPosition.y, chassisSuspensionFrontLeft.localPosition.y), MathExtensions.Average(chassisSuspensionBackRight.localPosition.z, chassisSuspensionFrontLeft.localPosition.z));
            m_suspensionFront = new Vector3(MathExtensions.Average(chassisSuspensionBackRight.localPosition.x, chassisSuspensionFrontLeft.localPosition.x), MathExtensions.Average(chassisSuspensionBackRight.localPosition.y, chassisSuspensionFrontLeft.localPosition.y), chassisSuspensionFrontLeft.localPosition.z);
            m_suspensionBack = new Vector3(MathExtensions.Average(chassisSuspensionBackRight.localPosition.x, chassisSuspensionFrontLeft.localPosition.x), MathExtensions.Average(chassisSuspensionBackRight.localPosition.y, chassisSuspensionFrontLeft.localPosition.y), chassisSuspensionBackRight.localPosition.z);

            //in order to accommodate independent suspension adjustments need 4 of these - front left and back right already exist, the others need to be made
            m_suspensionVisual[0] = FindNodeInChassis("Visual_SuspensionFrontLeft");
            m_suspensionVisual[0].SetParent(m_bodyNode, true);
            m_suspensionVisual[3] = FindNodeInChassis("Visual_SuspensionBackRight");
            m_suspensionVisual[3].SetParent(m_bodyNode, true);
            // Front-right and back-left have no marker nodes, so they are created here as siblings
            // of the front-left visual under the body node.
            m_suspensionVisual[1] = new GameObject("Visual_SuspensionFrontRight").transform;
            m_suspensionVisual[1].transform.SetParent(m_suspensionVisual[0].parent, false);
            // Mirrors front-left across x. A front-left visual at (-0.7, 0.2, 1.1) gives a
            // front-right at (0.7, 0.2, 1.1).
            m_suspensionVisual[1].transform.localPosition = new Vector3(-m_suspensionVisual[0].localPosition.x, m_suspensionVisual[0].localPosition.y, m_suspensionVisual[0].localPosition.z);
            m_suspensionVisual[2] = new GameObject("Visual_SuspensionBackLeft").transform;
            m_suspensionVisual[2].transform.SetParent(m_suspensionVisual[0].parent, false);
            // Mirrors back-right across x in the same way to get back-left.
            m_suspensionVisual[2].transform.localPosition = new Vector3(-m_suspensionVisual[3].localPosition.x, m_suspensionVisual[3].localPosition.y, m_suspensionVisual[3].localPosition.z);
            // Removes the mean of the four edge points from the stored body offset, so the body
            // offset is measured from the suspension centre.
            m_initialBodyOffset -= (m_suspensionLeft + m_suspensionRight + m_suspensionFront + m_suspensionBack) / 4.0f;

            // Needs the suspension points and visuals just set up, so it must run after them.
            UpdateSuspension();

            SetPerkSlots(m_carDefinition.m_perkSlots);
            SetPerks(m_carDefinition.m_perks);

            if (m_carDefinition.m_isMonster) {
                ForceMonster();
            }

            //attach all of the components to the body
            foreach (ComponentWrapper instance in m_components) {
                if (instance != null && instance.m_node != null) {
                    instance.m_node.SetParent(m_bodyNode, false);
                }
            }

            // Any ghost from the previous body is destroyed, because a new one is made from the
            // new mesh.
            if (m_ghostObject != null) {
                Destroy(m_ghostObject);
            }
            if (m_forUI == false) {
                // The ghost is a child of the body mesh object with an identity local transform,
                // so it overlaps the body exactly.
                m_ghostObject = Instantiate(GetBodyMeshMeshObject().gameObject, GetBodyMeshMeshObject(), false);
                
                m_ghostObject.name = "Ghost";
                m_ghostObject.transform.localPosition = Vector3.zero;
                m_ghostObject.transform.localScale = Vector3.one;
                m_ghostObject.transform.localRotation = Quaternion.identity;
                if (ForMaskedUIList == true) {
                    m_ghostObject.gameObject.SetActive(false);
                }
                // MergedSubmeshes drops submeshes whose material is the inventory's emergency
                // material and puts the rest in one submesh.
                m_ghostMesh = MergedSubmeshes(m_ghostObject.GetComponent<MeshFilter>().sharedMesh, m_ghostObject.GetComponent<MeshRenderer>().sharedMaterials);
                m_ghostObject.GetComponent<MeshFilter>().sharedMesh = m_ghostMesh;
                // The merged ghost mesh has a single submesh, so only the first material is kept.
                m_ghostObject.GetComponent<MeshRenderer>().sharedMaterials = new Material[] { m_ghostObject.GetComponent<MeshRenderer>().sharedMaterials[0] };
                m_ghostObject.GetComponent<MeshRenderer>().receiveShadows = false;
                ColoriseBodyGhost((m_ghostMesh));
            }

            // Shifts every direct child of the body, including reparented nodes and components,
            // back by the chassis Body node position. It also sets the Car layer on those children
            // only, not deeper ones. The next swap adds the offset back before teardown.
            for (int i = 0; i < m_bodyNode.childCount; i++) {
                m_bodyNode.GetChild(i).localPosition -= (chassisBodyPos);
                m_bodyNode.GetChild(i).gameObject.layer = Layers.Car;
            }


            // Paint and decal are applied only on the first load; later swaps reuse
            // m_carPaintMaterial state and only refresh windshield and decal.
            if (m_appliedPaint == false) {
                ApplyPaintAndDecal();
            }

            SetWindshieldColor(m_carDefinition.m_windshield);
            SetDecal(m_decalIndex);

            if (Bootstrap.Instance != null) {
                // The dirtiness texture is looked up by the definition's owner count in the
                // inventory's map.
                SetDirtiness(Bootstrap.Instance.InventoryManager.m_ownerDirtinessMap[m_carDefinition.m_owners].m_texture);
                // A colour of -1 selects slider mode 1; otherwise the paint type of that palette
                // entry is used.
                if (m_carDefinition.m_color == -1) {
                    SetMaterialSliders(1);
                }
                else {
                    SetMaterialSliders((int)PropVisual.m_paintInfo[m_carDefinition.m_color].m_paintType);
                }
            }
        }
        else {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Driven by braking, velocity and physics state; it only toggles the two brake light nodes.
    /// </summary>
    private void UpdateBrakeLights() {
        //this isn't ideal but sometimes we know we are in a state where we do not want the lights even though we normally would
        if (ForMaskedUIList == true) {
            m_brakeLightNodeL.gameObject.SetActive(false);
            m_brakeLightNodeR.gameObject.SetActive(false);
            return;
        }
        // Local cars show brake lights while braking or when stopped with physics on, but only
        // after m_everMoved is set.
        if (m_isLocal) {
            //local info is actually refreshed constantly after brakes are released until the car stops. as a result we need to check that this has ever moved for the very first frame
            m_brakeLightNodeL.gameObject.SetActive(m_everMoved && (m_isBraking || (m_physicsOn == true && m_velocity == 0)));
            m_brakeLightNodeR.gameObject.SetActive(m_everMoved && (m_isBraking || (m_physicsOn == true && m_velocity == 0)));
        }
        else {
            //remote cars are currently updated once a second for movements and doing it by velocity is more likely to show us the state we want
            m_brakeLightNodeL.gameObject.SetActive(m_velocity == 0);
            m_brakeLightNodeR.gameObject.SetActive(m_velocity == 0);
        }
    }

    /// <summary>
    /// Applies a garage definition to this car: a body whose index changed is requested, along with
    /// wheels, perks and components, and paint, dirtiness and suspension values are set. Body and
    /// component loads finish later in CheckBodyLoading and CheckComponentLoading. A null
    /// definition or make-and-model returns without change.
    /// </summary>
    public void UpdateFromGarageInfo(CarInstanceDefinition definition) {
        if (definition == null || definition.m_carMakeAndModel == null) {
            return;
        }
        // Stored before the make-and-model check, so m_carDefinition holds the new definition even
        // when the check below logs an error.
        m_carDefinition = definition;

        // The first call fixes the make and model; a later definition with a different one logs an
        // error and applies nothing else.
        if (m_currentMakeAndModel != null && definition.m_carMakeAndModel != m_currentMakeAndModel) {
            Debug.LogError("Changing MakeAndModel is not supported - create a new car instead!");
        }
        else {
            if (m_currentMakeAndModel == null) {
                m_currentMakeAndModel = definition.m_carMakeAndModel;
            }

            if (m_currentMakeAndModel == null) return;

            // While disabled for ROI no loads are started, and the definition is kept for a later
            // call.
            if (IsDisabledForROI) return;

            // One slot per make-and-model component category, created once; slots stay null until
            // a component is requested.
            if (m_components == null) {
                m_components = new ComponentWrapper[m_currentMakeAndModel.m_components.Count];
            }

            if (m_chassisLoaded == false) {
                LoadChassis("CarModels/" + m_currentMakeAndModel.m_chassis);
            }
            if (m_bodyIndex != definition.m_body) {
                int bodyIndex = definition.m_body;
                // An out-of-range body index falls back to body 0, but m_bodyIndex records the
                // requested index. So with 5 bodies a request for 7 loads body 0 once and is not
                // reloaded on the next identical call.
                if (bodyIndex >= m_currentMakeAndModel.m_bodyData.Count) {
                    bodyIndex = 0; // Note 0 is the position of the default body for the car
                }

                LoadBody("CarModels/" + m_currentMakeAndModel.m_bodyData[bodyIndex].m_path);
                m_bodyIndex = definition.m_body;
            }
            if (m_wheelIndex != definition.m_wheels) {
                SetWheels(definition.m_wheels);
            }

            SetPerkSlots(definition.m_perkSlots);
            SetPerks(definition.m_perks);
            //if both body and chassis are loaded, then we can stop playing the loading animation, if not, car will do it upon finishing loading whichever one is outstanding
            if (m_bodyLoaded == true && m_chassisLoaded == true) {
                if (m_carDefinition.m_isMonster) {
                    ForceMonster();
                }
                // Aerial handling here only runs once both loads are done; otherwise
                // CheckBodyLoading sets up the aerial when the body arrives. Unlike that path,
                // this one indexes the aerials list directly.
                if (definition.m_aerial == -1) {
                    m_aerialBase.SetActive(false);
                }
                else {
                    m_aerialBase.SetActive(true);
                    m_aerialTopper.sharedMesh = Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials)[definition.m_aerial].m_mesh;
                    if (ForMaskedUIList == true) {
                        m_aerialBase.GetComponent<aerialBase>().m_segments[0].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                        m_aerialBase.GetComponent<aerialBase>().m_segments[1].transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                        m_aerialTopper.transform.GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
                    }
                }
            }

            // A slot is loaded when it is empty and the definition asks for a component, or when
            // its stored index differs. That includes a change to -1, which removes it. This loop
            // reads definition.m_components by the make-and-model's component count.
            for (int i = 0; i < m_currentMakeAndModel.m_components.Count; i++) {
                if (m_components[i] == null && definition.m_components[i] != -1) {
                    LoadComponent(i, definition.m_components[i]);
                }
                else if (m_components[i] != null && m_components[i].m_index != definition.m_components[i]) {
                    LoadComponent(i, definition.m_components[i]);
                }
            }

            // Non-UI cars get paint and decal through CheckBodyLoading; UI cars reapply them on
            // every update.
            if (m_forUI == true) {
                ApplyPaintAndDecal();
            }

            SetWindshieldColor(m_carDefinition.m_windshield);
            SetDirtiness(Bootstrap.Instance == null ? null : Bootstrap.Instance.InventoryManager.m_ownerDirtinessMap[m_carDefinition.m_owners].m_texture);
            if (m_carDefinition.m_color == -1) {
                SetMaterialSliders(1);
            }
            else {
                SetMaterialSliders((int)PropVisual.m_paintInfo[m_carDefinition.m_color].m_paintType);
            }
            // Only the enum value is stored here; the suspension visuals are updated elsewhere.
            m_suspensionHeight = (PropCarSuspension.SuspensionHeight)definition.m_suspension;

        }
    }
    /// <summary>
    /// Starts an asynchronous load of component index in slot, or removes the slot's node when
    /// index is -1. The loaded asset is attached later by CheckComponentLoading.
    /// </summary>
    public void LoadComponent(int slot, int index) {
        // Removal destroys the node and records -1. An empty slot, or one whose node is already
        // gone, is left as is, including its index.
        if (index == -1) {
            if (m_components[slot] != null && m_components[slot].m_node != null) {
                m_components[slot].m_node.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(m_components[slot].m_node.gameObject);
                m_components[slot].m_index = index;
            }
        }
        else {
            if (m_components[slot] == null) {
                m_components[slot] = new ComponentWrapper();
            }

            // While the slot's previous request is still pending, the call returns and the new
            // index is not recorded. A later call after CheckComponentLoading clears m_request can
            // start it.
            if (m_components[slot].m_request != null) {
                return;
            }
            // The old node is not destroyed here; CheckComponentLoading destroys it once the new
            // request completes, so the old part stays visible meanwhile.
            m_components[slot].m_name = "CarModels/" + m_currentMakeAndModel.m_components[slot].m_components[index].m_path;
            m_components[slot].m_request = Resources.LoadAsync<Transform>("CarModels/" + m_currentMakeAndModel.m_components[slot].m_components[index].m_path);
            m_components[slot].m_index = index;
        }
    }

    /// <summary>
    /// m_emergencyLights maps each renderer to the material slot that shows the emergency light.
    /// Entries whose renderer was destroyed are skipped.
    /// </summary>
    public void SwitchEmergencyMaterialTo(Material m) {
        foreach (KeyValuePair<MeshRenderer, int> entry in m_emergencyLights) {
            if (entry.Key != null) {
                Material[] mats = entry.Key.sharedMaterials;
                // sharedMaterials hands back a copy, so the slot is replaced in the copy and the
                // array assigned back.
                mats[entry.Value] = m;
                entry.Key.sharedMaterials = mats;
            }
        }
    }

    /// <summary>
    /// Polled until done. It returns at once if any slot's request is still pending, so all
    /// components are applied together in one pass. Failed, placeholder and merged components end
    /// with m_request cleared and no node in the slot.
    /// </summary>
    public void CheckComponentLoading() {
        for (int i = 0; i < m_components.Length; i++) {
            ComponentWrapper component = m_components[i];
            if (component == null) {
                continue;
            }
            if (component.m_request != null && component.m_request.isDone == false) {
                return; //have to wait until they are all done loading to apply a patch - base instead will have non-null but null resource
            }
        }

        //if we got here, all of the requests are done
        bool hasForUIComponent = false;
        bool hasPhysicsComponent = false;
        for (int i = 0; i < m_components.Length; i++) {
            ComponentWrapper component = m_components[i];
            if (component == null) {
                continue;
            }

            if (component.m_request != null && component.m_request.isDone == true) {
                // The slot's previous node is destroyed as soon as its replacement finishes
                // loading, even if that load then fails or is skipped.
                if (component.m_node != null) {
                    component.m_node.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(component.m_node.gameObject);
                }
                // A missing asset is logged and its request cleared, so the slot stays without a
                // node until another index is requested.
                if (component.m_request.asset == null) {
                    Debug.LogError("Failed to load component " + component.m_name + ", check to make sure it exists!");
                    component.m_request = null;
                    continue;
                }
                component.m_resource = component.m_request.asset as Transform;

                component.m_request = null;

                // Merging is tried only outside UI. It needs a MeshRenderer either on the prefab
                // root with no children or on its first child; anything else is skipped as a
                // placeholder.
                bool useWholeNode = false;
                if (ForUI) {
                    useWholeNode = true; // NB we don't care for UI, just grab the whole node
                }
                else {
                    Transform target = null;
                    if (component.m_resource.childCount == 0 && component.m_resource.GetComponent<MeshRenderer>() != null) {
                        target = component.m_resource;
                    }
                    else if (component.m_resource.childCount != 0 && component.m_resource.GetChild(0).GetComponent<MeshRenderer>() != null) {
                        target = component.m_resource.GetChild(0);
                    }
                    else {
                        Debug.LogWarning(m_carDefinition.m_carMakeAndModel.name + " has placeholder(?) component " + component.m_resource.gameObject.name + ", skipping...");
                        continue;
                    }

                    MeshFilter meshFilter = target.GetComponent<MeshFilter>();
                    MeshRenderer meshRenderer = target.GetComponent<MeshRenderer>();

                    // here we check to make sure all the submeshes have submatch submaterial names in the body - if not we cannot make this work, UNLESS it's the UI - Magneto is an oddball parent set where he has 3 doors but 2 door materials, so it cannot fit, but it doesn't _matter_ for the UI.
                    for (int j = 0; j < meshFilter.sharedMesh.subMeshCount; j++) {
                        int index = GetMaterialIndex(meshRenderer.sharedMaterials[j].name);
                        if (index == -1) {
                            Debug.LogWarning("Car has no " + meshRenderer.sharedMaterials[j].name + " material, cannot merge!");
                            useWholeNode = true;
                            break;
                        }
                    }
                    // Reached only when every component submesh's material name has a match in the
                    // body; each pair is (body submesh index, component submesh index).
                    if (useWholeNode == false) {
                        List<Tuple<int, int>> meshMapping = new List<Tuple<int, int>>();
                        for (int j = 0; j < meshFilter.sharedMesh.subMeshCount; j++) {
                            int index = GetMaterialIndex(meshRenderer.sharedMaterials[j].name);
                            meshMapping.Add(new Tuple<int, int>(index, j));
                        }

                        // The component becomes part of the body mesh and the ghost, so no node is
                        // created for it. Both flags force an upload at the end.
                        MergeIntoBody(GetBodyMeshMeshObject().GetComponent<MeshFilter>().mesh, meshFilter.sharedMesh, meshMapping);
                        MergeIntoGhost(m_ghostMesh, meshFilter.sharedMesh, meshRenderer.sharedMaterials);
                        hasForUIComponent = true;
                        hasPhysicsComponent = true;
                    }
                }
                // Whole-node components are instantiated under the body and shifted by the chassis
                // Body offset, matching what CheckBodyLoading does to the body's other children.
                if (useWholeNode) {
                    component.m_node = UnityEngine.Object.Instantiate(component.m_resource, m_bodyNode, false);

                    component.m_node.localPosition -= (FindNodeInChassis("Body").localPosition);

                    // Only the same root-or-first-child renderer that merging would use gets the
                    // car paint material and is merged into the ghost.
                    if (component.m_node.transform.childCount == 0 && component.m_node.transform.GetComponent<MeshRenderer>() != null) {
                        hasForUIComponent = true;
                        SetComponentTexture(component.m_node.transform.GetComponent<MeshRenderer>());
                    }
                    else if (component.m_node.transform.childCount != 0 && component.m_node.transform.GetChild(0).GetComponent<MeshRenderer>() != null) {
                        hasForUIComponent = true;
                        SetComponentTexture(component.m_node.transform.GetChild(0).GetComponent<MeshRenderer>());
                    }

                    // Every renderer under the node is checked, not only the main one, so
                    // emergency light parts deeper in the prefab are found too.
                    MeshRenderer[] emergencyCheck = component.m_node.transform.GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer renderer in emergencyCheck) {
                        ConsiderMeshForEmergency(renderer, Bootstrap.Instance.InventoryManager.m_emergencyMaterial);
                    }
                }
            }
        }
        //we tell the mesh to re-upload its data, since we updated it directly through its references earlier, else Unity will never check to update for us
        if (hasForUIComponent && m_ghostObject != null) {
            // UploadMeshData(false) keeps the mesh readable, so later merges can read vertices and
            // triangles again.
            m_ghostMesh.UploadMeshData(false);
        }
        if (hasPhysicsComponent) {
            GetBodyMeshMeshObject().GetComponent<MeshFilter>().mesh.UploadMeshData(false);
        }
    }

    /// <summary>
    /// Replaces CarPaint slots on a component renderer with the car's shared paint copy, so later
    /// paint changes recolour the component too, and turns off its shadow casting. For masked UI
    /// lists every other slot gets a masked copy. Otherwise the loop stops at the first CarPaint
    /// slot and later slots stay as they are. The result is then merged into the ghost.
    /// </summary>
    private void SetComponentTexture(MeshRenderer renderer) {
        Material[] mats = renderer.sharedMaterials;

        for (int i = 0; i < mats.Length; i++) {
            if (renderer.sharedMaterials[i].name.StartsWith("CarPaint")) {
                mats[i] = m_carPaintMaterial;
                if (ForMaskedUIList == false) {
                    break; // i.e. ur done here
                }
            }
            else {
                if (ForMaskedUIList == true) {
                    Material newMat = new Material(mats[i]);
                    ApplyMaskingToMaterial(newMat);
                    mats[i] = newMat;
                }
            }
        }
        renderer.sharedMaterials = mats;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        // Uses the final material array, so emergency-material submeshes can be excluded from the
        // ghost.
        if (m_ghostObject != null) {
            MergeIntoGhost(m_ghostMesh, renderer.GetComponent<MeshFilter>().sharedMesh, mats);
        }
    }
    /// <summary>
    /// Appends a component to the single-submesh ghost. Source vertices go after the destination's,
    /// and every non-emergency source submesh is put into submesh 0 with its indices offset by the
    /// old vertex count. Then every vertex is given the same colour. No UVs or normals are carried
    /// over.
    /// </summary>
    private void MergeIntoGhost(Mesh destination, Mesh source, Material[] materials) {
        Vector3[] destinationVertices = destination.vertices;
        Vector3[] sourceVertices = source.vertices;
        Vector3[] allVertices = new Vector3[destinationVertices.Length + sourceVertices.Length];
        Array.Copy(destinationVertices, allVertices, destinationVertices.Length);
        int destinationLength = destinationVertices.Length;
        Array.Copy(sourceVertices, 0, allVertices, destinationLength, sourceVertices.Length);


        // Sizes the index buffer first, counting only submeshes that will be copied, so the array
        // is filled exactly.
        int triCount = destination.GetTriangles(0).Length;
        for (int i = 0; i < source.subMeshCount; i++) {
            if (materials[i] != Bootstrap.Instance.InventoryManager.m_emergencyMaterial) {
                triCount += source.GetTriangles(i).Length;
            }
        }
        int[] allTriangles = new int[triCount];

        int[] destinationTriangles = destination.GetTriangles(0);
        Array.Copy(destinationTriangles, 0, allTriangles, 0, destinationTriangles.Length);
        int destinationTriLength = destinationTriangles.Length;

        for (int i = 0; i < source.subMeshCount; i++) {
            if (materials[i] == Bootstrap.Instance.InventoryManager.m_emergencyMaterial) { //emergency lights shouldn't affect body color
                continue;
            }
            // With 100 destination vertices, a source triangle (0, 1, 2) becomes (100, 101, 102).
            int[] sourceTriangles = source.GetTriangles(i);
            for (int t = 0; t < sourceTriangles.Length; t++) {
                sourceTriangles[t] += destinationLength;
            }

            Array.Copy(sourceTriangles, 0, allTriangles, destinationTriLength, sourceTriangles.Length);
            destinationTriLength += sourceTriangles.Length;
        }
        // colors32 must match the new vertex count, so all vertices, old and new, are recoloured
        // rather than just the added ones.
        Color32[] colors = new Color32[destinationVertices.Length + sourceVertices.Length];
        Color32 average = GetBottomBRDFColor();
        for (int i = 0; i < destinationVertices.Length + sourceVertices.Length; i++) {
            colors[i] = average;
        }
        // Vertices are assigned before SetTriangles so the new indices fall inside the vertex
        // array.
        destination.vertices = allVertices;
        destination.SetTriangles(allTriangles, 0);
        destination.colors32 = colors;
    }

    /// <summary>
    /// Gives the whole ghost one flat colour from GetBottomBRDFColor and uploads it while keeping
    /// it readable for later merges.
    /// </summary>
    private void ColoriseBodyGhost(Mesh destination) {
        Color32[] colors = new Color32[destination.vertexCount];
        Color32 average = GetBottomBRDFColor();
        for (int i = 0; i < destination.vertexCount; i++) {
            colors[i] = average;
        }
        destination.colors32 = colors;
        destination.UploadMeshData(false);
    }

    /// <summary>
    /// Appends a component's vertices, UVs and normals to the body mesh and adds its triangles to
    /// the body submesh named by each mapping pair. first is the body submesh and second is the
    /// component submesh. The same mesh is returned.
    /// </summary>
    private Mesh MergeIntoBody(Mesh destination, Mesh source, List<Tuple<int, int>> meshMapping) {
        Vector3[] destinationVertices = destination.vertices;
        Vector3[] sourceVertices = source.vertices;
        Vector3[] allVertices = new Vector3[destinationVertices.Length + sourceVertices.Length];
        Array.Copy(destinationVertices, allVertices, destinationVertices.Length);
        int destinationLength = destinationVertices.Length;
        Array.Copy(sourceVertices, 0, allVertices, destinationLength, sourceVertices.Length);

        Vector2[] destinationUV = destination.uv;
        Vector2[] sourceUV = source.uv;
        // Sized by the source vertex count rather than its UV count, so a source without UVs
        // leaves zero UVs and the array still matches the vertex count.
        Vector2[] allUV = new Vector2[destinationUV.Length + sourceVertices.Length];
        Array.Copy(destinationUV, allUV, destinationUV.Length);

        if (sourceUV.Length != 0) {
            Array.Copy(sourceUV, 0, allUV, destinationUV.Length, sourceUV.Length);
        }

        Vector3[] destinationNormals = destination.normals;
        Vector3[] sourceNormals = source.normals;
        // Likewise, a source without normals leaves zero normals for its vertices.
        Vector3[] allNormals = new Vector3[destinationNormals.Length + sourceVertices.Length];
        Array.Copy(destinationNormals, allNormals, destinationNormals.Length);
        Array.Copy(sourceNormals, 0, allNormals, destinationNormals.Length, sourceNormals.Length);

        // Vertices are set first because the UV and normal arrays must match the new vertex count.
        destination.vertices = allVertices;
        destination.uv = allUV;
        destination.normals = allNormals;

        // A component submesh mapped to body material 2 gets its triangles, offset by the old
        // vertex count, appended to body submesh 2.
        for (int i = 0; i < meshMapping.Count; i++) {
            int[] sourceTriangles = source.GetTriangles(meshMapping[i].second);
            int[] destinationTriangles = destination.GetTriangles(meshMapping[i].first);
            int[] allTriangles = new int[sourceTriangles.Length + destinationTriangles.Length];
            Array.Copy(destinationTriangles, 0, allTriangles, 0, destinationTriangles.Length);
            for (int j = 0; j < sourceTriangles.Length; j++) {
                sourceTriangles[j] += destinationLength;
            }
            Array.Copy(sourceTriangles, 0, allTriangles, destinationTriangles.Length, sourceTriangles.Length);
            destination.SetTriangles(allTriangles, meshMapping[i].first);
        }
        return destination;
    }

    /// <summary>
    /// Builds a new mesh with the original's vertices and one submesh holding the triangles of
    /// every submesh not drawn with the emergency material. Submeshes of 300, 90 (emergency) and 60
    /// indices give 360 indices. Only vertices and triangles are copied.
    /// </summary>
    private Mesh MergedSubmeshes(Mesh originalMesh, Material[] materials) {
        Mesh newMesh = new Mesh();

        newMesh.vertices = originalMesh.vertices;
        int tris = 0;
        // The first pass counts indices so the combined array is allocated once at its exact size.
        for (int i = 0; i < originalMesh.subMeshCount; i++) {
            if (materials[i] == Bootstrap.Instance.InventoryManager.m_emergencyMaterial) {
                continue;
            }
            tris += originalMesh.GetTriangles(i).Length;
        }
        int[] trisArray = new int[tris];
        int countUp = 0;
        for (int i = 0; i < originalMesh.subMeshCount; i++) {
            if (materials[i] == Bootstrap.Instance.InventoryManager.m_emergencyMaterial) {
                continue;
            }
            int[] mytris = originalMesh.GetTriangles(i);
            Array.Copy(mytris, 0, trisArray, countUp, mytris.Length);
            countUp += mytris.Length;
        }
        newMesh.triangles = trisArray;

        // Kept readable because MergeIntoGhost and ColoriseBodyGhost later read and rewrite this
        // mesh.
        newMesh.UploadMeshData(false);

        return newMesh;
    }
}
