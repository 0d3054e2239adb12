/*
 * Gives a terrain cell its rendered mesh, collider and per-cell material. OnLoad does nothing
 * until the elevation map is loaded. It then borrows a pooled object from FTerrainController,
 * builds the mesh from elevation data (only in Runtime mode), clones a material and binds the
 * splat map to it, attaches the collider and positions the object. OnUnload undoes these steps in
 * a fixed order and hands the pooled object back. OnEnable and OnDisable toggle the renderer and
 * collider only while a pooled object is held. BlendNormalsWithTGT replaces this mesh's normals
 * with normals blended against a neighbouring cell's mesh along one side.
 */
using UnityEngine;
using System;

namespace FTerrain {
    [System.Serializable]
    public class CellMeshHandler : CellGraphicsHandlerBase {

        public const string kSplatmapChannelName = "_Control";

        /// <summary>
        /// Pooled scene object supplying the filter, renderer, collider and transform. It is null
        /// before a successful load and after unload, and the other methods test it to tell whether
        /// the cell has content.
        /// </summary>
        public PoolableCell     pCell;
        public FMesh            fMesh;
        public MeshFilter       meshFilter;
        public MeshRenderer     meshRenderer;

        public MeshCollider     meshCollider;
        public Material         groundMaterial;




        // the original material stored in  GetComponent<MeshRenderer>().materials only containting
        // references to assets , not instanciated based on the source map
        public Material originalSharedMat;

        // runtime instance
        public Material runtimeMaterial;

        public CellMeshHandler() {
        }


        protected override void OnLoad(Cell _cell) {
            base.OnLoad(_cell);

            // Without elevation data no pooled object is taken, so pCell stays null and enable,
            // disable and positioning become no-ops.
            if (!_cell.elevationMap.isLoaded) {
                return;
            }

            // mesh + mesh rendering + collider
            if (pCell == null) {
                // A pool that yields nothing is treated as fatal and the load aborts with an
                // exception.
                pCell = FTerrainController.GetCellInstance();
                if (pCell != null) {
                    meshFilter = pCell.meshFilter;
                    meshRenderer = pCell.meshRenderer;
                } else {
                    throw new Exception("Could not GetCellInstance()");
                }
            }


            if (fMesh == null) {
                // DontSave keeps this runtime-only container out of scene saving, so OnUnload has
                // to destroy it explicitly.
                fMesh = ScriptableObject.CreateInstance<FMesh>();
                fMesh.hideFlags = HideFlags.DontSave;

            }


            // Only Runtime builds a mesh. Simple and Baked only warn, which leaves fMesh.mesh
            // unset for the collider and the filter untouched, and any other mode throws.
            switch (_cell.rootCell.meshCreationMode) {

                case FTerrain.MeshCreationMode.Simple:
                Debug.LogWarning("Cell.MeshCreationMode.Simple not implemented");
                break;


                case FTerrain.MeshCreationMode.Baked:
                Debug.LogWarning("Cell.MeshCreationMode.Baked not implemented");
                break;


                case FTerrain.MeshCreationMode.Runtime:
                CreateMesh(_cell, true);
                break;


                default:
                throw new Exception("Not implemented!");
            }


            if (runtimeMaterial == null) {

                // The renderer's current material is remembered before it is overwritten below, so
                // OnUnload can put it back on the pooled object.
                originalSharedMat = meshRenderer.sharedMaterial;

                Material matToDuplicate;

                // A configured groundMaterial takes priority; otherwise the pooled renderer's own
                // material is cloned.
                if (groundMaterial == null) {
                    matToDuplicate = originalSharedMat;
                } else {
                    matToDuplicate = groundMaterial;
                }

                // Each cell gets its own copy so that binding its splat map does not change a
                // material shared by other cells.
                Material runtimeMat         = new Material(matToDuplicate);

                runtimeMat.CopyPropertiesFromMaterial(matToDuplicate);
                runtimeMat.shaderKeywords   = matToDuplicate.shaderKeywords;

                runtimeMat.hideFlags        = HideFlags.DontSave;

                runtimeMaterial = runtimeMat;


            }
            // Assigning sharedMaterial rather than material avoids Unity silently creating yet
            // another instance.
            meshRenderer.sharedMaterial = runtimeMaterial;

            runtimeMaterial.SetTexture(kSplatmapChannelName, _cell.splatMap.data);

            // The collider is attached after CreateMesh because it reuses fMesh.mesh.
            HandleCollider(_cell.collisionType);

            PositionContent(_cell);

        }




        /// <summary>
        /// Only SphericOnOrigin moves the object here, to the cell centre and rotated by
        /// rotationToZero. Plane and Spheric keep the placement that PoolEnable gave it in
        /// CreateMesh.
        /// </summary>
        protected override void OnPositionContent(Cell _cell) {
            base.OnPositionContent(_cell);

            if (pCell == null) {
                return;
            }


            // POSITIONING

            switch (_cell.rootCell.creationMode) {


                case FTerrain.CreationMode.Plane:
                break;


                case FTerrain.CreationMode.Spheric:
                break;


                case FTerrain.CreationMode.SphericOnOrigin:
                pCell.thisTransform.position = _cell.center;
                pCell.thisTransform.rotation = _cell.rotationToZero;
                break;


                default:
                throw new Exception("Not implemented!");
            }

        }



        protected override void OnUnload(Cell _cell) {



            // Mesh references are cleared before the mesh itself is destroyed further down, so no
            // component is left pointing at it.
            if (meshFilter != null) {
                meshFilter.sharedMesh = null;
            }


            if (meshCollider != null) {
                meshCollider.sharedMesh = null;
            }


            // The original material is restored before the runtime copy is destroyed, so the
            // pooled renderer is not left holding a destroyed material.
            if (meshRenderer != null && originalSharedMat != null) {
                meshRenderer.sharedMaterial = originalSharedMat;
                originalSharedMat = null;
            }


            if (runtimeMaterial != null) {
                // Outside play mode Destroy cannot be used, so edit-mode teardown uses
                // DestroyImmediate.
                if (!Application.isPlaying) {
                    GameObject.DestroyImmediate(runtimeMaterial);
                } else {
                    GameObject.Destroy(runtimeMaterial);
                }
            }


            // need to be last 
            if (fMesh != null && fMesh.mesh != null) {
                // The mesh is destroyed before the FMesh that holds it, while that reference can
                // still be read.
                if (!Application.isPlaying) {
                    GameObject.DestroyImmediate(fMesh.mesh);
                    GameObject.DestroyImmediate(fMesh);
                } else {
                    GameObject.Destroy(fMesh.mesh);
                    GameObject.Destroy(fMesh);
                }

                // Clearing fMesh makes the next OnLoad create a fresh container.
                fMesh = null;
            }


            // Component references belonged to the returned pooled object; the next OnLoad fetches
            // them again from whatever instance the pool hands out.
            meshFilter = null;
            meshRenderer = null;
            meshCollider = null;

            if (pCell != null) {
                pCell.PoolDisable(!Application.isPlaying);
            }

            pCell = null;


            base.OnUnload(_cell);

        }


        protected override void OnEnable(Cell _cell) {
            base.OnEnable(_cell);

            // Load may have returned early without a pooled object, leaving meshRenderer null.
            if (pCell == null) {
                return;
            }

            meshRenderer.enabled = true;
            // With NoCollision there is no meshCollider.
            if (meshCollider != null) meshCollider.enabled = true;
        }

        protected override void OnDisable(Cell _cell) {
            base.OnDisable(_cell);

            if (pCell == null) {
                return;
            }

            meshRenderer.enabled = false;
            if (meshCollider != null) meshCollider.enabled = false;
        }



        /// <summary>
        /// Plane builds a flat grid with no displacement function. The spherical modes pass
        /// LocalWorldPositionAtUV so that each vertex is placed from its UV on the sphere. The size
        /// is passed as x and z with zero height. For a 100×50 cell this gives (100, 0, 50).
        /// </summary>
        protected void CreateMesh(Cell _cell, bool tangents) {


            if (_cell != null) {

                Vector2     cellSize                    = _cell.size;
                FMesh.DisplacementFunction disFunc      = null;


                switch (_cell.rootCell.creationMode) {

                    case FTerrain.CreationMode.Plane:
                    break;

                    case FTerrain.CreationMode.Spheric:
                    case FTerrain.CreationMode.SphericOnOrigin:
                    disFunc = _cell.LocalWorldPositionAtUV;
                    break;

                    default:
                    throw new Exception("Not implemented!");
                }


                fMesh.mesh = fMesh.CreateMesh(_cell.elevationMap.data,
                    _cell.elevationMap.resolution,
                    new Vector3(cellSize.x, 0, cellSize.y),
                    tangents,
                    disFunc,
                    FMesh.TriangulationMode.TopToBottom);


                // The pooled object is activated at the cell centre, but its renderer is turned
                // off at once, so the cell stays invisible until OnEnable runs.
                pCell.PoolEnable(_cell.center, pCell.thisTransform.rotation, false, null);
                meshRenderer.enabled = false;
                meshFilter.sharedMesh = fMesh.mesh;
            }



        }



        /// <summary>
        /// Only MeshCollider borrows the pooled object's collider and feeds it the current mesh.
        /// NoCollision leaves meshCollider null, which OnEnable and OnDisable check for.
        /// </summary>
        public void HandleCollider(Cell.CollisionType t) {


            switch (t) {

                case Cell.CollisionType.MeshCollider:
                if (pCell.meshCollider == null) {
                    Debug.LogError("CellMeshHandler>HandleCollider  NO MESH COLLIDER");
                } else {
                    meshCollider                = pCell.meshCollider;
                    meshCollider.sharedMesh     = fMesh.mesh;
                }
                break;

                case Cell.CollisionType.NoCollision:
                break;
            }
        }



        public void BlendNormalsWithTGT(Cell target, CustomSide side) {


            if (pCell == null) {
                return;
            }


            if (fMesh == null) {
                Debug.LogError("CellMeshHandler   ERROR BlendNormalsWithTGT    fMesh == null ");
                return;
            }

            if (fMesh.mesh == null) {
                Debug.LogError("CellMeshHandler   ERROR BlendNormalsWithTGT   fMesh.mesh == null ");
                return;
            }

            if (target.meshHandler == null) {
                Debug.LogError("CellMeshHandler   ERROR BlendNormalsWithTGT   target.meshHandler == null ");
                return;
            }

            if (target.meshHandler.fMesh == null) {
                Debug.LogError("CellMeshHandler   ERROR BlendNormalsWithTGT   target.meshHandler.fMesh == null");
                return;
            }


            // This mesh's resolution is passed for both grids, so the target mesh is expected to
            // share the same vertex grid dimensions.
            Vector2 res = new Vector2((float)(fMesh.iResX), (float)(fMesh.iResY));
            fMesh.normals = FMeshTools.BlendNormalsGridded(side, res, res, fMesh.normals, target.meshHandler.fMesh.normals);
            // fMesh.normals is only an array, so the result has to be written back to the Unity
            // mesh to take effect.
            fMesh.mesh.normals = fMesh.normals;


        }

    }


}
