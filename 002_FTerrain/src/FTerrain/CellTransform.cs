using UnityEngine;

namespace FTerrain{
	[ExecuteInEditMode]
	public class CellTransform : MonoBehaviour {

	    public Transform m_transform = null;		
		
		/// <summary>
		/// Local position inside the cell, relative to the cell's center
		/// </summary>
	    public Vector3 localPosition;		
		/// <summary>
		/// Local rotation inside the cell, relative to the cell's local rotation
		/// </summary>
		public Quaternion localRotation;	
		
		
		/// <summary>
		/// World coordinates of the transform pivot - used for placing the pivot at coordinates rather than sizeless points
		/// </summary>
	    public Vector2d pivotWorldCoordinates;

		/// <summary>
		/// The child-most <see cref="Cell"/> in a <see cref="FTerrainWorld"/> that contains this transform.
		/// </summary>
		/// <description>
		/// Every cell level between the terrain and the parent includes a reference to all the child nodes
		/// contained by it, so child leaf nodes can be accessed directly from a parent in O(1).
		/// This allows us to cache an accessible reference to the child-most cell that contains this transform,
		/// that is, the leaf node of the coordinate tree containing this transform, for speedy access (O(1)) 
		/// to surface data
		/// </description>
		public Cell cell;

		// Use this for initialization
		void Awake(){
			Init();
			RegisterEvents();
		}
		
		void Init(){
			if(m_transform == null){
				m_transform = GetComponent<Transform>();
			}
			RegisterEvents();
		}
		
		void OnDestroy(){
			DeRegisterEvents();
		}
		
		public void RegisterEvents(){
			if(cell!=null){
				// Removing before adding keeps the handler attached once even when Awake and Init
				// both call this.
				cell.onCellPositionUpdated -=  CellPositionUpdate;
				cell.onCellPositionUpdated +=  CellPositionUpdate;
			}
		}
		
		public void DeRegisterEvents(){
			if(cell!=null){
				cell.onCellPositionUpdated -=  CellPositionUpdate;
			}
		}
		
		public void SetCell(Cell _cell){
			// Only a different cell drops the old subscription; passing the same cell keeps it.
			if(cell!=null && cell!=_cell){
				DeRegisterEvents();
			}
			// SetCell does not subscribe to the new cell; RegisterEvents must run afterwards for
			// position updates to arrive.
			cell = _cell;
		}
		
		/// <summary>
		/// Places this at 0,0,0 in cell's local space.
		/// </summary>
		/// <param name="_cell">
		/// A <see cref="Cell"/>
		/// </param>
		public void PositionInCell(Cell _cell){
			SetCell(_cell);
			// In edit mode Awake may not have run yet, so m_transform is looked up here before
			// use.
			if(!Application.isPlaying){
				Init();
			}
			// The stored offset is added to the cell center and the stored rotation is applied
			// before the cell's rotationToZero, the inverse of RegisterOffsetsForCell, so a
			// register then position round trip leaves the transform where it was.
			m_transform.position = _cell.center + localPosition;
			m_transform.rotation = localRotation * _cell.rotationToZero;
		}
		
		public void RegisterOffsetsForCell(Cell _cell){
			SetCell(_cell);
			if(!Application.isPlaying){
				Init();
			}
			localPosition = m_transform.position - _cell.center;
			// Inverse of PositionInCell: for a cell center (100,0,50) and a transform at
			// (103,2,50), localPosition becomes (3,2,0).
			localRotation = m_transform.rotation * Quaternion.Inverse(_cell.rotationToZero);
		}
		
		/// <summary>
		/// A wDepth of -1 selects the deepest cell at the pivot coordinates; any other value
		/// selects that depth.
		/// </summary>
		public void RegisterCoordinates(int wDepth = -1){
			if(m_transform == null){
				m_transform = transform;
			}
			// register pivot coordinates
			pivotWorldCoordinates = FTerrainController.actualTerrain.terrain.GetWorldCoordinatesFromPosition(m_transform.position);
			// piggyyback on the transform component to save cell references
			// so that our cells exist in the hierarchy
			// and that we don't have to calculate every frame.
			if(wDepth == -1){
				SetCell( FTerrainController.actualTerrain.terrain.SubCellAtCoordsAndMaxDepth(pivotWorldCoordinates) );
			}
			else{
				SetCell( FTerrainController.actualTerrain.terrain.SubCellAtCoordsAndDepth(pivotWorldCoordinates, wDepth) );
			}
		}
		
		public void PlaceAtCoordinates(){
			if(m_transform == null){
				m_transform = transform;
			}
			m_transform.position = FTerrainController.actualTerrain.terrain.LocalWorldPositionAtCoords(pivotWorldCoordinates);	
		}
		
		public void RestorePosition(){
			if(cell!=null){
				PositionInCell(cell);
			}
		}
		
		/// <summary>
		/// Handler for the cell's onCellPositionUpdated, which puts this transform back at its
		/// stored offset.
		/// </summary>
		public void CellPositionUpdate(){
			RestorePosition();
		}
	}
}
