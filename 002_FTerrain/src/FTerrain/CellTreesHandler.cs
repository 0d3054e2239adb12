/*
 * Handles tree content for one terrain cell. OnLoad returns early unless the tree map is loaded,
 * then checks the mesh creation mode the same way the mesh handler does. HandleCollider currently
 * does nothing for either collision type. CreateInstances lays an outer grid over the cell with
 * one square per tree-map texel and splits each square into 10×10 slots. Each slot is chosen with
 * a probability equal to that texel's red channel, and its centre position is computed.
 */
using UnityEngine;
using System;


namespace FTerrain {
    [System.Serializable]
    public class CellTreesHandler : CellGraphicsHandlerBase {

        /// <summary>
        /// Outer grid spanning the whole cell, with one square per tree-map texel. It is created
        /// lazily and reused across calls.
        /// </summary>
        private Virtual2DGrid placementGrid;
        /// <summary>
        /// Subdivision of one outer square into subDims slots, filled by subGridWithResolution.
        /// </summary>
        private Virtual2DGrid placementCellGrid;



        public CellTreesHandler () {
        }



        protected override void OnLoad( Cell _cell ) {
            base.OnLoad(_cell);


            // A cell whose tree map has not been loaded skips mode handling and collider setup.
            if ( !_cell.treeMap.isLoaded ) {
                return;
            }


            // mesh + mesh rendering + collider
            switch( _cell.rootCell.meshCreationMode ) {

                case FTerrain.MeshCreationMode.Simple:
                    Debug.LogWarning("Cell.MeshCreationMode.Simple not implemented");
                    break;




                case FTerrain.MeshCreationMode.Baked:
                    Debug.LogWarning("Cell.MeshCreationMode.Baked not implemented");

                    break;




                case FTerrain.MeshCreationMode.Runtime:
                    break;




                default:
                    throw new Exception("Not implemented!");
            }



            // Neither collision type currently does anything for trees.
            HandleCollider(_cell.collisionType );

        }




        protected override void OnUnload( Cell _cell ) {

            base.OnUnload(_cell);
        }




        protected override void OnEnable( Cell _cell ) {
            base.OnEnable(_cell);


        }

        protected override void OnDisable( Cell _cell ) {
            base.OnDisable(_cell);

        }




        protected void CreateInstances( Cell _cell ) {

            if ( _cell != null ) {

                Vector2 cellSize = _cell.size;
                FMesh.DisplacementFunction disFunc = null;

                switch( _cell.rootCell.creationMode ) {

                    case FTerrain.CreationMode.Plane:
                        break;

                    case FTerrain.CreationMode.Spheric:
                    case FTerrain.CreationMode.SphericOnOrigin:
                        disFunc = _cell.LocalWorldPositionAtUV;
                        break;

                    default:
                        throw new Exception("Not implemented!");
                }


                if ( placementGrid == null ) {
                    placementGrid = new Virtual2DGrid();
                    placementCellGrid = new Virtual2DGrid();
                }


                // Each texel is split into 10×10 candidate slots. A 64×64 tree map therefore means
                // 64·64·100 = 409,600 random draws.
                Vector2i subDims = new Vector2i(10, 10);

                // outer grid

                placementGrid.setSize(cellSize);
                placementGrid.setResolution(_cell.treeMap.resolution);

                // The outer grid must have its size and resolution set first, because the subgrid
                // is derived from one of its squares.
                placementGrid.subGridWithResolution(subDims, ref placementCellGrid);



                int width               = _cell.treeMap.width; 
                int height              = _cell.treeMap.height; 
                Color[] trees           = _cell.treeMap.data;

                int idx=0;

                Color t0;

                Vector2 sgSubCorner = new Vector2();
                Vector2 position = new Vector2();
                Vector2 halfSubSize = new Vector2();
                // Half of one slot's size, added later to move a slot's corner to its centre.
                halfSubSize = placementCellGrid.subGridSize();
                halfSubSize /= 2.0f;

                for ( int j=0; j<height; j++) {
                    for ( int i=0; i<width; i++) {

                        // The tree map is read row by row, with i as the column and j as the row.
                        idx = i+width*j;
                        t0  = trees[ idx ];



                        sgSubCorner = placementGrid.bottomLeftCornerOfSubGridAtCoordinates(i,j);


                        for ( int n=0; n<subDims.y; n++) {
                            for ( int m=0; m<subDims.x; m++) {
                                // The red channel acts as a per-slot probability. With r = 0.3
                                // about 30 of a texel's 100 slots are chosen, with r = 0 none are,
                                // and with r = 1 effectively all are.
                                if ( UnityEngine.Random.value < t0.r ) {


                                    // Slot centre = texel square corner + slot corner within the
                                    // square + half a slot. With 0.5-unit slots, slot (2,1) of a
                                    // square at (10,20) lands at (11.25, 20.75).
                                    position = placementCellGrid.bottomLeftCornerOfSubGridAtCoordinates(m,n);

                                    position += sgSubCorner;
                                    position += halfSubSize;





                                }
                            }
                        }


                    }
                }

            }


        }



        /// <summary>
        /// Both cases are empty, so tree handling currently adds no collision.
        /// </summary>
        public void HandleCollider(Cell.CollisionType t) {


            switch(t) {

                case Cell.CollisionType.MeshCollider:
                    break;

                case Cell.CollisionType.NoCollision:
                    break;
            }
        }

    }

}
