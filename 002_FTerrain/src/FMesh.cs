using UnityEngine;
using System;

[Serializable]
public class FMesh : ScriptableObject {
	public int iResX;
	public int iResY;

	public int vertexCount;
	[NonSerialized]
	public Vector3[] vertices;
	[NonSerialized]
	public int[] triangles;
	[NonSerialized]
	public Vector3[] normals;
	[NonSerialized]
	public Vector4[] tangents;
	[NonSerialized]
	public Color[] colors;
	[NonSerialized]
	public Color32[] colors32;
	[NonSerialized]
	public Vector2[] uv;         
	[NonSerialized]
	public Vector2[] uv2;
	[NonSerialized]
	public Mesh mesh;
	public TriangulationMode triangulationMode;
	
	public FMesh() {
		vertexCount = 0;
		grid = new Virtual2DGrid();
		vertRes = Vector2i.zero;
		quadRes = Vector2i.zero;
		virtualVertexCount = 0;
		virtualIndexCount = 0;
		totalVertexCount = 0;
		virtualQuadsCount = 0;
		totalQuadsCount = 0;
		indexCount = 0;
		currTris = 0;
		areaCorner = Vector2.zero;
		areaToSubstract = Vector2.zero;
		startCoords = Vector2i.zero;
		endCoords = Vector2i.zero;
		diff = Vector2i.zero;
		newTriangles = null;
	}

	public void UpdateMesh() {
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.normals = normals;
		mesh.tangents = tangents;
		mesh.colors = colors;
		mesh.colors32 = colors32;
		mesh.uv = uv;
		mesh.uv2 = uv2;

		mesh.RecalculateBounds();

		mesh.Optimize();
	}

	/// <summary>
	/// This function creates a subgrid within the actual mesh, so that clients may remove chunks of the mesh
	/// that don't overlap it at all, for performance optimization purposes.
	/// 
	/// The procedure is:
	/// 
	/// 1. Given the list of non-overlapping areas, calculate every quad in each area.
	/// 2. Create a combined grid from the areas and remove the vertices that don't overlap with the areas' grids,
	///    as well as the quads that belong to those vertices.
	/// </summary>
	public void SubstractNonOverlappingAreas(Vector2 meshResolution, Vector2 meshSize, FArea[] areas, int areasCount) {
		// Needs the buffers built by CreateMesh; without them there is nothing to subtract from.
		if (vertexCount == 0 || mesh == null) {
			Debug.LogError ("FMesh instance is not initialized, yet.");
			return;
		}
		
		// With no areas the full stored triangle list is restored, which undoes any earlier
		// subtraction.
		if (areasCount == 0) {
			mesh.triangles = triangles;
			return;
		}
		
		if (grid == null) {
			grid = new Virtual2DGrid();
		}
		grid.setSize(meshSize);
		grid.setResolution(meshResolution);
		grid.getIntResolution(ref vertRes);
		quadRes = vertRes - Vector2i.one;
		virtualVertexCount = vertRes.x * vertRes.y;
		virtualIndexCount = 6 * (quadRes.x * quadRes.y);
		totalVertexCount = virtualVertexCount;
		virtualQuadsCount = quadRes.x * quadRes.y;
		totalQuadsCount = virtualQuadsCount;
		
		for (int i = 0; i < areasCount; i++) {
			areaCorner = areas[i].bottomLeftCorner;
			areaToSubstract = areas[i].size;
			grid.subGridCoordsAtPositionClamped(areaCorner, ref startCoords);
			grid.subGridCoordsAtPositionClamped(areaCorner + areaToSubstract, ref endCoords);
			diff = endCoords - startCoords;
			// Each area removes diff.x * diff.y quads. Overlapping areas are subtracted twice, so
			// this count can fall below the real number of surviving quads.
			totalQuadsCount -= diff.x * diff.y;
		}

		// Two triangles of three indices each per quad. Example: a 4x4 quad grid with one 2x2 area
		// leaves 12 quads and 72 indices.
		indexCount = 6 * totalQuadsCount;

		// debugging
		if (indexCount > virtualIndexCount) {
			Debug.LogError ("indexCount: " + indexCount + " tris: " + virtualIndexCount + " totalVertexCount: " + totalVertexCount);
			return;
		}

		// Source triangles are always the full list kept in this.triangles, never the
		// already-reduced mesh.
		currTris = triangles.Length;
		newTriangles = new int[indexCount];

		if (indexCount > 0) {
			int vId = 0;
			Vector2i gridCoords = Vector2i.zero;
			int trisIndex = 0;
			
			int sourceTrisIndexEnd = 0;
	
			int trisInArea = 0;
			bool emergencyExit = false;		// a variable that ensures that it gets moving no matter what, so that it doesn't get stucked
			
			// Each pass writes the triangle's three indices at trisIndex and then rewinds, so a
			// kept triangle is only committed once it has been tested against every area.
			for (int binormal = 0; binormal < currTris; binormal += 3) {
				for (int i = 0; i < areasCount; i++) {
					areaCorner = areas[i].bottomLeftCorner;
					areaToSubstract = areas[i].size;
					grid.subGridCoordsAtPositionClamped(areaCorner, ref startCoords);
					grid.subGridCoordsAtPositionClamped(areaCorner + areaToSubstract, ref endCoords);
					trisInArea = 0;
					
					for (int j = 0; j < 3; j++) {
						sourceTrisIndexEnd = binormal + j;
						vId = triangles[sourceTrisIndexEnd];
						
						// The output buffer is sized from the quad estimate; if more triangles
						// survive than estimated, stop rather than write past newTriangles.
						if (trisIndex >= indexCount) {
							emergencyExit = true;
							break;
						}
						newTriangles[trisIndex] = vId;

						// get the grid coordinates of the current vertex
						gridCoords.x = vId % vertRes.x;
						// Decodes a row-major vertex index, which holds only while the source
						// triangles were built with vertRes.x vertices per row. Example: with
						// vertRes.x = 5, vId 12 gives column 2, row 2.
						gridCoords.y = vId / vertRes.x;
					
						// Bounds are inclusive, so a vertex on an area's edge counts as inside; a
						// triangle is dropped only when all three vertices fall in one single
						// area.
						if (gridCoords.x >= startCoords.x && gridCoords.x <= endCoords.x && gridCoords.y >= startCoords.y && gridCoords.y <= endCoords.y) {
							trisInArea++;
							if (trisInArea == 3) {
								// Rewinds past the j indices already written for this triangle, so
								// the next triangle overwrites them and the dropped triangle
								// leaves no trace.
								trisIndex -= j;
								break;		// proceed with the next triangle, since this one overlaps the current area
							}
						}
						trisIndex++;
					}

					// if this triangle lies within the current area, stop checking the remaining areas
					if (trisInArea == 3 || emergencyExit) {
						break;
					}
					// This area did not contain the whole triangle; undo the three speculative
					// writes so the next area starts from the same slot.
					trisIndex -= 3;
				}

				if (emergencyExit) {
					break;
				}

				// if this triangle has at least one non-overlapping vertex, keep it
				if (trisInArea < 3) {
					// Commit the triangle: no area contained all three of its vertices, so its
					// speculative writes stay.
					trisIndex += 3;
				}
			}

			// debugging test
			if (trisIndex != indexCount) {
				Debug.LogError ("trisIndex: " + trisIndex + " indexCount: " + indexCount);
			}
		}
		
		// Only the index buffer changes; the vertex buffers keep every vertex, including those no
		// triangle now references.
		mesh.triangles = newTriangles;
	}

	/// <summary>
	/// This function does basically the same thing as the one above, but it also removes the extra vertices
	/// in a straightforward way.
	/// </summary>
	public void SubstractNonOverlappingAreasRemovingExtraVertices(Vector2 meshResolution, Vector2 meshSize, FArea[] areas, int areasCount) {
		if (vertexCount == 0 || mesh == null) {
			Debug.LogError ("FMesh instance is not initialized, yet.");
			return;
		}
		
		if (areasCount == 0) {
			UpdateMesh();
			return;
		}
		
		if (grid == null) {
			grid = new Virtual2DGrid();
		}
		grid.setSize(meshSize);
		grid.setResolution(meshResolution);
		Vector2i vertRes = Vector2i.zero;
		grid.getIntResolution(ref vertRes);
		Vector2i quadRes = vertRes - Vector2i.one;
		int virtualVertexCount = vertRes.x * vertRes.y;
		int virtualIndexCount = 6 * (quadRes.x * quadRes.y);
		int quadsCountWithoutOverlap = quadRes.x * quadRes.y;
		
		Vector2 areaCorner = Vector2.zero;
		Vector2 areaToSubstract = Vector2.zero;
		Vector2i startCoords = Vector2i.zero;
		Vector2i endCoords = Vector2i.zero;
		Vector2i diff = Vector2i.zero;
		int overlappedQuads = 0;
		int overlappedVerts = 0;
		for (int i = 0; i < areasCount; i++) {
			areaCorner = areas[i].bottomLeftCorner;
			areaToSubstract = areas[i].size;
			grid.subGridCoordsAtPositionClamped(areaCorner, ref startCoords);
			grid.subGridCoordsAtPositionClamped(areaCorner + areaToSubstract, ref endCoords);
			diff.x = endCoords.x - startCoords.x;
			diff.y = endCoords.y - startCoords.y;
			// Inner vertices of an area block are (diff.x - 1) * (diff.y - 1); the checks below
			// add the border rows, columns and corners that become unused when the area touches
			// the grid edge.
			overlappedQuads += (diff.x) * (diff.y);
			// Example: an area spanning 3x2 quads in the grid interior frees 2 * 1 = 2 vertices,
			// since its border vertices are still shared with kept quads outside it.
			overlappedVerts += (diff.x - 1) * (diff.y - 1);
			if (startCoords.x <= 0) {
				overlappedVerts += diff.y - 1;
			}
			if (startCoords.y <= 0) {
				overlappedVerts += diff.x - 1;
			}
			if (endCoords.x >= quadRes.x) {
				overlappedVerts += diff.y - 1;
			}
			if (endCoords.y >= quadRes.y) {
				overlappedVerts += diff.x - 1;
			}
			// A corner vertex belongs to no other quad only when the area covers both edges that
			// meet there.
			if (startCoords.x <= 0 && startCoords.y <= 0) {
				overlappedVerts += 1;
			}
			if (startCoords.x <= 0 && endCoords.y >= quadRes.y) {
				overlappedVerts += 1;
			}
			if (endCoords.x >= quadRes.x && startCoords.y <= 0) {
				overlappedVerts += 1;
			}
			if (endCoords.x >= quadRes.x && endCoords.y >= quadRes.y) {
				overlappedVerts += 1;
			}
		}
		
		// This count sizes the new vertex arrays, so it must be at least the number of distinct
		// vertices that survive or the copy below overruns them.
		int totalVertexCount = virtualVertexCount - overlappedVerts;
		
		// Only logged; a non-positive count still reaches the array allocation below.
		if (totalVertexCount <= 0) {
			Debug.Log ("totalVertexCount: " + totalVertexCount + " vertexCount: " + vertexCount);
		}
		
		int quadsCount = quadsCountWithoutOverlap - overlappedQuads;
		int indexCount = 6 * quadsCount;
		
		// debugging
		if (indexCount > virtualIndexCount) {
			Debug.LogError ("indexCount: " + indexCount + " tris: " + virtualIndexCount + " totalVertexCount: " + totalVertexCount);
			return;
		}

		int currTris = triangles.Length;
		
		// Tangents are optional; a mesh built without them keeps a null tangent buffer.
		bool hasTangents = this.tangents != null && this.tangents.Length > 0;
		// Colours are optional too; CreateMesh never fills them.
		bool hasColors = this.colors != null && this.colors.Length > 0;
		
		Vector3[] vertices = new Vector3[totalVertexCount];
		Vector2[] uv = new Vector2[totalVertexCount];
		Vector3[] normals = new Vector3[totalVertexCount];
		Vector4[] tangents = hasTangents ? new Vector4[totalVertexCount] : null;
		Color[] colors = hasColors ? new Color[totalVertexCount] : null;
		
		int[] newTriangles = new int[indexCount];

		if (indexCount > 0) {
			int vId = 0;
			Vector2i gridCoords = Vector2i.zero;
			int trisIndex = 0;
			
			int sourceTrisIndexEnd = 0;

			int trisInArea = 0;
			bool emergencyExit = false;		// a variable that ensures that it gets moving no matter what, so that it doesn't get stucked
			
			for (int binormal = 0; binormal < currTris; binormal += 3) {
				for (int i = 0; i < areasCount; i++) {
					areaCorner = areas[i].bottomLeftCorner;
					areaToSubstract = areas[i].size;
					grid.subGridCoordsAtPositionClamped(areaCorner, ref startCoords);
					grid.subGridCoordsAtPositionClamped(areaCorner + areaToSubstract, ref endCoords);
					trisInArea = 0;
					
					for (int j = 0; j < 3; j++) {
						sourceTrisIndexEnd = binormal + j;
						vId = triangles[sourceTrisIndexEnd];
						
						if (trisIndex >= indexCount) {
							emergencyExit = true;
							break;
						}
						newTriangles[trisIndex] = vId;

						// get the grid coordinates of the current vertex
						gridCoords.x = vId % vertRes.x;
						gridCoords.y = vId / vertRes.x;
					
						if (gridCoords.x >= startCoords.x && gridCoords.x <= endCoords.x && gridCoords.y >= startCoords.y && gridCoords.y <= endCoords.y) {
							trisInArea++;
							if (trisInArea == 3) {
								trisIndex -= j;
								break;		// proceed with the next triangle, since this one overlaps the current area
							}
						}
						trisIndex++;
					}

					// if this triangle lies within the current subgrid, stop checking the remaining areas
					if (trisInArea == 3 || emergencyExit) {
						break;
					}
					trisIndex -= 3;
				}

				if (emergencyExit) {
					break;
				}

				// if this triangle has at least one non-overlapping vertex, keep it
				if (trisInArea < 3) {
					trisIndex += 3;
				}
			}

			// debugging test
			if (trisIndex != indexCount) {
				Debug.LogError ("trisIndex: " + trisIndex + " indexCount: " + indexCount);
			}
			
			// Transform triangle indices into a new vertex buffer
			int numVertices = 0;
			bool foundExistingVertex = false;
			Vector3 currVert;
			int it = 0;
			// Compacts the vertices: each kept index is remapped to its first occurrence in the
			// new buffer. The linear search makes this quadratic in the kept vertex count.
			for (int i = 0; i < trisIndex; i++) {
				vId = newTriangles[i];
				currVert = this.vertices[vId];
			
				foundExistingVertex = false;
				it = 0;
				for (int j = it; j < numVertices; j++) {
					// Vertices are matched by position, not by index, so two source vertices at
					// the same position merge and keep the uv, normal and colour of the first one.
					if (vertices[j] == currVert) {
						newTriangles[i] = j;
						foundExistingVertex = true;
						break;
					}
				}
				if (!foundExistingVertex) {
					newTriangles[i] = numVertices;

					vertices[numVertices] = currVert;
					uv[numVertices] = this.uv[vId];
					normals[numVertices] = this.normals[vId];
					if (hasTangents) {
						tangents[numVertices] = this.tangents[vId];
					}
					// Reads this.colors only when it has been populated, since CreateMesh never
					// fills it.
					if (hasColors) {
						colors[numVertices] = this.colors[vId];
					}

					numVertices++;
				}
			}
		}
		
		// Clear before assigning, because the new vertex count is smaller than the one the current
		// triangles refer to.
		mesh.Clear();
		
		mesh.vertices = vertices;
		mesh.triangles = newTriangles;
		mesh.normals = normals;
		mesh.tangents = tangents;
		mesh.colors = colors;
		mesh.uv = uv;
		
		mesh.RecalculateBounds();
		
		mesh.Optimize();
	}

	/// <summary>
	/// Correct the height (actually normal) of patches vertices, so that they overlap seamlessly with 
	/// their parent patch. Also reduces transitional artifacts on lighting when crossing 
	/// between patches.
	/// </summary>
	public void EliminateCracks(FMesh superMesh, Vector2 superMeshResolution, Vector2 superMeshSize, Vector2 relativePosition,
	                            Vector2 thisMeshResolution, MergeSide mergeSide, int mergeFactorX, int mergeFactorY) {
		// No neighbour to match, so restore the unblended positions.
		if (mergeSide == MergeSide.None) {
			mesh.vertices = vertices;
			return;
		}
		
		// Work on copies so the stored vertices and normals stay unblended and the patch can be
		// merged again with another side mask.
		Vector3[] newVertices = new Vector3[vertexCount];
		Vector3[] newNormals = new Vector3[vertexCount];
		
		for (int i = 0; i < vertexCount; i++) {
			newVertices[i] = vertices[i];
			newNormals[i] = normals[i];
		}
		
		int vertResXThis = ((int)thisMeshResolution.x);
		int vertResXThisMinus1 = vertResXThis - 1;
		int vertResYThis = ((int)thisMeshResolution.y);
		int vertResYThisMinus1 = vertResYThis - 1;
		int vId = 0;
		float t = 0f;
		int quadX = 0, quadZ = 0;
		int quadIndex = 0;
		
		grid.setSize(superMeshSize);
		grid.setResolution(superMeshResolution);
		grid.subGridCoordsAtPositionClamped(relativePosition, ref startCoords);
		int quadXSup = startCoords.x, quadZSup = startCoords.y;
		Vector3 thisNormalA = new Vector3(0f, 0f, 0f);
		Vector3 thisNormalB = thisNormalA;
		Vector3 leftToRightNormalBegin = thisNormalA;
		Vector3 leftToRightNormalEnd = thisNormalA;
		Vector3 rightNormalA = thisNormalA;
		Vector3 rightNormalB = thisNormalA;
		int superMeshResolutionX = ((int)superMeshResolution.x);
		
		// MergeSide is a bit mask, so several sides can be fixed in one pass.
		bool needsFixBottom = (mergeSide & MergeSide.Bottom) == MergeSide.Bottom;
		bool needsFixUp = (mergeSide & MergeSide.Top) == MergeSide.Top;
		bool needsFixLeft = (mergeSide & MergeSide.Left) == MergeSide.Left;
		bool needsFixRight = (mergeSide & MergeSide.Right) == MergeSide.Right;
		
		// border rows and columns
		for (int row = 0; row < vertResYThis; row++) {
			for (int col = 0; col < vertResXThis; col++) {
				vId = row * vertResXThis + col;
				
				// bottom row
				if (row == 0 && needsFixBottom) {
					// Only every mergeFactorX-th border vertex lines up with a parent vertex; the
					// ones in between are pulled onto the straight line between those two, which
					// matches the coarser parent edge.
					quadX = col % mergeFactorX;
					if (quadX == 0) {
						// Parent normals are read row-major from the parent quad under
						// relativePosition, plus one per mergeFactorX child columns.
						quadIndex = quadZSup * superMeshResolutionX + quadXSup + col / mergeFactorX;
						leftToRightNormalBegin = superMesh.normals[quadIndex];
						// At the last column there is no next parent vertex, so the end normal
						// repeats the begin normal.
						if (col < vertResXThisMinus1) {
							leftToRightNormalEnd = superMesh.normals[quadIndex + 1];
						} else {
							leftToRightNormalEnd = leftToRightNormalBegin;
						}
						newNormals[vId] = leftToRightNormalBegin;
					} else {
						// Index of the parent-aligned vertex to the right. It must not run past
						// the row, so (vertResXThis - 1) should be a multiple of mergeFactorX.
						int xDown = col - quadX;
						int xUp = col + (mergeFactorX - quadX);
						// Example: mergeFactorX = 4 and col = 6 give quadX = 2 and t = 0.5, midway
						// between columns 4 and 8.
						t = (float)quadX / mergeFactorX;
						// Lerp reads endpoints from newVertices; on a left-to-right scan the lower
						// endpoint is already final, but the upper one has not been visited yet
						// and is still unmodified.
						newVertices[vId] = Vector3.Lerp(newVertices[xDown], newVertices[xUp], t);
						newNormals[vId] = Vector3.Lerp(leftToRightNormalBegin, leftToRightNormalEnd, t);
					}
				}
				// top row
				else if (row == vertResYThisMinus1 && needsFixUp) {
					quadX = col % mergeFactorX;
					if (quadX == 0) {
						quadIndex = (quadZSup + row / mergeFactorY) * superMeshResolutionX + quadXSup + col / mergeFactorX;
						leftToRightNormalBegin = superMesh.normals[quadIndex];
						if (col < vertResXThisMinus1) {
							leftToRightNormalEnd = superMesh.normals[quadIndex + 1];
						} else {
							leftToRightNormalEnd = leftToRightNormalBegin;
						}
						newNormals[vId] = leftToRightNormalBegin;
					} else {
						int xDown = row * vertResXThis + (col - quadX);
						int xUp = row * vertResXThis + (col + (mergeFactorX - quadX));
						t = (float)quadX / mergeFactorX;
						newVertices[vId] = Vector3.Lerp(newVertices[xDown], newVertices[xUp], t);
						newNormals[vId] = Vector3.Lerp(leftToRightNormalBegin, leftToRightNormalEnd, t);
					}
				}
				
				// left column
				if (col == 0 && needsFixLeft) {
					quadZ = row % mergeFactorY;
					if (quadZ == 0) {
						quadIndex = (quadZSup + row / mergeFactorY) * superMeshResolutionX + quadXSup;
						thisNormalA = superMesh.normals[quadIndex];
						if (row < vertResYThisMinus1) {
							// The next parent vertex up is one full parent row further on in the
							// normal array.
							thisNormalB = superMesh.normals[quadIndex + superMeshResolutionX];
						} else {
							thisNormalB = thisNormalA;
						}
						newNormals[vId] = thisNormalA;
					} else {
						// Row-start indices; the endpoints come from column 0 of rows that are
						// multiples of mergeFactorY.
						int yDown = (row - quadZ) * vertResXThis;
						int yUp = (row + (mergeFactorY - quadZ)) * vertResXThis;
						t = (float)quadZ / mergeFactorY;
						newVertices[vId] = Vector3.Lerp(newVertices[yDown], newVertices[yUp], t);
						newNormals[vId] = Vector3.Lerp(thisNormalA, thisNormalB, t);
					}
				}
				// right column
				else if (col == vertResXThisMinus1 && needsFixRight) {
					quadZ = row % mergeFactorY;
					if (quadZ == 0) {
						quadIndex = (quadZSup + row / mergeFactorY) * superMeshResolutionX + quadXSup + col / mergeFactorX;
						rightNormalA = superMesh.normals[quadIndex];
						if (row < vertResYThisMinus1) {
							rightNormalB = superMesh.normals[quadIndex + superMeshResolutionX];
						} else {
							rightNormalB = rightNormalA;
						}
						newNormals[vId] = rightNormalA;
					} else {
						int yDown = (row - quadZ) * vertResXThis + col;
						int yUp = (row + (mergeFactorY - quadZ)) * vertResXThis + col;
						t = (float)quadZ / mergeFactorY;
						newVertices[vId] = Vector3.Lerp(newVertices[yDown], newVertices[yUp], t);
						newNormals[vId] = Vector3.Lerp(rightNormalA, rightNormalB, t);
					}
				}
			}
		}

		// Only the mesh is updated; this.vertices and this.normals keep their unblended values.
		mesh.vertices = newVertices;
		mesh.normals = newNormals;
	}

	/// <summary>
	/// Given a position in the terrain (in local world space) and the terrain grid data, it calculates the quad
	/// at that position, and returns a TerrainQuad instance. Since this doesn't use a FarcryTerrain (only the 
	/// size and resolution of the terrain) the positive Z axis should be pointing up.
	/// </summary>
	private static TerrainQuad GetQuadFromPos(Vector3 localPos, float[] heightData, Vector2 dataRes, Vector2 cellSize) {
		Vector3[] nodes = new Vector3[4];
		
		int dataResX = (int)dataRes.x;
		int dataResY = (int)dataRes.y;
		
		// cellSize is divided by the data resolution, so it holds the whole terrain extent here,
		// not one cell.
		float cellSizeX = cellSize.x / dataResX;
		float cellSizeZ = cellSize.y / dataResY;
		float fractionalX = localPos.x / cellSizeX;
		float fractionalZ = localPos.z / cellSizeZ;
		
		float fractionalX1 = Mathf.Ceil(fractionalX);
		float fractionalZ1 = Mathf.Ceil(fractionalZ);
		float fractionalX0 = Mathf.Floor(fractionalX);
		float fractionalZ0 = Mathf.Floor(fractionalZ);
		
		// data integer arrays start on the Z axis. Reverse X axis coordinates.
		int ceilX = dataResX - Mathf.CeilToInt(fractionalX);
		// Z indices are also offset from dataResX, not dataResY, so this assumes square height
		// data.
		int ceilZ = dataResX - Mathf.CeilToInt(fractionalZ);
		int floorX = dataResX - Mathf.FloorToInt(fractionalX);
		int floorZ = dataResX - Mathf.FloorToInt(fractionalZ);
		
		// reverse X axis corners since that's how the cells are represented in the terrain
		nodes[0] = new Vector3(fractionalX0 * cellSizeX, heightData[floorX + floorZ * dataResX], fractionalZ0 * cellSizeZ);
		nodes[1] = new Vector3(fractionalX1 * cellSizeX, heightData[ceilX + floorZ * dataResX], fractionalZ0 * cellSizeZ);
		nodes[2] = new Vector3(fractionalX1 * cellSizeX, heightData[ceilX + ceilZ * dataResX], fractionalZ1 * cellSizeZ);
		nodes[3] = new Vector3(fractionalX0 * cellSizeX, heightData[floorX + ceilZ * dataResX], fractionalZ1 * cellSizeZ);
		
		TerrainQuad quad = new TerrainQuad(nodes);
		
		quad.SetDataIndices(floorX, floorZ, ceilX, ceilZ);
		return quad;
	}
	
	public TerrainQuad GetQuadFromPos(Vector2 coords, Vector2 quadSize, float[] heightData, Vector2 resolution, Vector2 dataSize) {
		Vector3[] nodes = new Vector3[4];
		
		int resX = (int) resolution.x;
		float quadSizeX = quadSize.x;
		float quadSizeZ = quadSize.y;
		float fractionalX = coords.x;
		float fractionalZ = coords.y;
		
		// reverse the ordering on the X axis
		float fractionalX0 = resolution.x - 1 - Mathf.Floor(fractionalX);
		float fractionalZ0 = Mathf.Floor(fractionalZ);
		float fractionalX1 = fractionalX0 + 1f;
		float fractionalZ1 = fractionalZ0 + 1f;
		
		// calculate the indices in the terrain data coordinate system (starting on bottom-left, increase to the right and up)
		int floorX = Mathf.FloorToInt(fractionalX);
		int floorZ = Mathf.FloorToInt(fractionalZ);
		int ceilX = floorX + 1;
		int ceilZ = floorZ + 1;
		
		// reverse X axis corners since that's how the cells are represented in the terrain,
		// also multiply the positions by their respective cell sizes, so that they are 
		// expressed in the terrain's local space
		nodes[0] = new Vector3(fractionalX0 * quadSizeX, heightData[ceilX + floorZ * resX], fractionalZ0 * quadSizeZ);
		nodes[1] = new Vector3(fractionalX1 * quadSizeX, heightData[floorX + floorZ * resX], fractionalZ0 * quadSizeZ);
		nodes[2] = new Vector3(fractionalX1 * quadSizeX, heightData[floorX + ceilZ * resX], fractionalZ1 * quadSizeZ);
		nodes[3] = new Vector3(fractionalX0 * quadSizeX, heightData[ceilX + ceilZ * resX], fractionalZ1 * quadSizeZ);
		
		TerrainQuad quad = new TerrainQuad(nodes);
		
		quad.SetDataIndices(floorX, floorZ, ceilX, ceilZ);
		return quad;
	}

	/// <summary>
	/// Creates a terrain mesh, which can be CPU displaced.
	/// </summary>
	public Mesh CreateMesh(float[] data, Vector2 resolution, Vector3 size, bool createTangents, DisplacementFunction displace,
	                       TriangulationMode triangulationMode=TriangulationMode.TopToBottom) {
		this.triangulationMode = triangulationMode;
		iResX = (int)resolution.x;
		iResY = (int)resolution.y;
		int resYMinus1 = iResY - 1;
		int resXMinus1 = iResX - 1;
		
		vertexCount = iResX * iResY;
		
		// Heights are read row-major, iResX per row; extra data beyond vertexCount is ignored.
		if (data.Length < vertexCount) {
			Debug.LogError ("Not enough data to create the mesh (" + data.Length + " / " + vertexCount + ")");
			return null;
		}
		
		int r = 0; int c = 0;
		Vector3 cDifference, anotherCDifference;
		int index = 0;
		Vector2 texCoord;
		// uv runs from 0 to 1 inclusive across the grid. Example: resolution 5 gives a step of
		// 0.25. Resolution 1 divides by zero.
		Vector2 rescaleUv = new Vector2(1f / (resolution.x - 1f), 1f / (resolution.y - 1f));
		
		Vector3 scale = new Vector3(size.x / (resolution.x - 1f), size.y, size.z / (resolution.y - 1f));
		// Centres the grid on the origin in X and Z; the height is used unscaled, since size.y is
		// not applied.
		Vector2 offset = new Vector2(-(size.x * 0.5f), -(size.z * 0.5f));
		
		Vector3 tangent;
		int tris = 0;
		
		// generate vertices and texture coordinates
		vertices = new Vector3[vertexCount];
		uv = new Vector2[vertexCount];
		tangents = new Vector4[vertexCount];
		
		// generate triangle array
		triangles = new int[resXMinus1 * resYMinus1 * 6];
		
		for (r = 0; r < iResY; r++) {
			for (c = 0; c < iResX; c++) {
				index = r * iResX + c;
				texCoord = Vector2.Scale(new Vector2(c, r), rescaleUv);
				
				float y = 0f;
				y = data[index];
				
				Vector3 pos;
				if (displace != null) {
					// A displacement function replaces the whole position, so it must add its own
					// scale and offset.
					pos = displace(texCoord, y);
				} else {
					pos = new Vector3(c * scale.x + offset.x, y, r * scale.z + offset.y);
				}
				
				vertices[index] = pos;
				uv[index] = texCoord;
				
				// The tangent is the centred difference along the row, one-sided at the edges; it
				// always points along +X in this grid. The w of -1 sets the bitangent sign.
				if (createTangents) {
					if (c > 0) {
						cDifference = new Vector3((float)c - 1, 0, (float)r);
					} else {
						cDifference = new Vector3((float)c, 0, (float)r);
					}
					
					
					if (c < resXMinus1) {
						anotherCDifference = new Vector3((float)c + 1, 0, (float)r);
					} else {
						anotherCDifference = new Vector3((float)c, 0, (float)r);
					}
					
					tangent = Vector3.Scale(scale, anotherCDifference - cDifference);
					tangent.Normalize();
					
					tangents[index] = new Vector4(tangent.x, tangent.y, tangent.z, -1.0f);
				}
				
				// add triangles for the current grid square
				if (r < resYMinus1 && c < resXMinus1) {
					// Both modes keep the same winding and differ only in which diagonal splits
					// the quad.
					if (triangulationMode == TriangulationMode.TopToBottom) {
						triangles[tris++] = r * iResX + c;
						triangles[tris++] = (r + 1) * iResX + c;
						triangles[tris++] = r * iResX + c + 1;
						
						triangles[tris++] = (r + 1) * iResX + c;
						triangles[tris++] = (r + 1) * iResX + c + 1;
						triangles[tris++] = r * iResX + c + 1;
					} else if (triangulationMode == TriangulationMode.BottomToTop) {
						triangles[tris++] = r * iResX + c;
						triangles[tris++] = (r + 1) * iResX + c;
						triangles[tris++] = (r + 1) * iResX + c + 1;
						
						triangles[tris++] = r * iResX + c;
						triangles[tris++] = (r + 1) * iResX + c + 1;
						triangles[tris++] = r * iResX + c + 1;
					}
				}
			}
		}

		//generate internal mesh:
		mesh = new Mesh();
		// The mesh is generated at runtime and is kept out of saved scenes and assets.
		mesh.hideFlags = HideFlags.DontSave;
		
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uv;
		
		//normals
		mesh.RecalculateNormals();
		// Keeps a copy of the computed normals, because UpdateMesh and EliminateCracks reuse this
		// array.
		normals = mesh.normals;
		
		// tangents
		if (createTangents) {
			mesh.tangents = tangents;
		}
		
		// bounds
		mesh.RecalculateBounds();
		
		mesh.Optimize();

		return mesh;
	}

	/// <summary>
	/// Creates a terrain mesh, which can be CPU displaced.
	/// Version that directly returns a Standard mesh
	/// with indices compliant. This is necessary for the split-function
	/// support.
	/// </summary>
	public static Mesh CreateMeshST(float[] data, Vector2 resolution, Vector3 size, bool tangents, DisplacementFunction displace)
	{
		int iResX = (int)resolution.x;
		int iResY = (int)resolution.y;
		
		int vertexCount = iResX * iResY;
		
		if(data.Length < vertexCount) return null;
		
		// Build new mesh
		int r = 0; int c = 0;
		Vector3 cDifference, anotherCDifference;
		Mesh mesh = new Mesh();
		
		Vector3[] vertices = new Vector3[vertexCount];
		Vector2[] texCoords = new Vector2[vertexCount];
		Vector4[] tangentsWR = new Vector4[vertexCount];
		
		Vector2 duv = new Vector2(1.0f / (resolution.x - 1), 1.0f / (resolution.y - 1));
		Vector3 scale = new Vector3(size.x / (resolution.x - 1), size.y, size.z / (resolution.y - 1));
		
		//generate triangle array
		int[] triangles = new int[(iResX-1) * (iResY-1) * 6];
		
		Color[] allignedColors = new Color[vertexCount];
		
		Vector3 pos;
		
		Vector2 offset = new Vector2(-(size.x * 0.5f), -(size.z * 0.5f));
		
		// Rows loop to iResY and columns to iResX, with index r * iResX + c.
		for(r = 0; r < iResY; r++)
		{
			for(c = 0; c < iResX; c++)
			{
				int index = r * iResX + c;
				
				
				Vector2 uv = Vector2.Scale(new Vector2(c, r), duv);
				
				pos = new Vector3(c * scale.x + offset.x, data[index], r * scale.z + offset.y);
				
				// Colours come from the raw height, before displacement.
				allignedColors[index] = ColorFromHeight(pos.y);
				
				
				if(displace != null)
				{
					pos = displace(new Vector2(uv.x, uv.y), pos.y);
				}
				
				// Create vertex
				vertices[index] = pos;
				
				// Texture coords
				texCoords[index] = uv;
				
				if(tangents)
				{
					if (c > 0)
					{
						cDifference = new Vector3(c - 1, 0, r);
					}
					else
					{
						cDifference = new Vector3(c, 0, r);
					}
					
					
					if (c < iResX - 1)
					{
						anotherCDifference = new Vector3(c + 1, 0, r);
					}
					else
					{
						anotherCDifference = new Vector3(c, 0, r);
					}
					
					Vector3 tangentialWR = Vector3.Scale(scale, anotherCDifference - cDifference).normalized;
					
					tangentsWR[index] = new Vector4(tangentialWR.x, tangentialWR.y, tangentialWR.z, -1.0f);
				}
			}
		}
		
		// Add triangles for every major grid square
		int tris = 0;
		for(r = 0; r < iResY - 1; r++)
		{
			for(c = 0; c < iResX - 1; c++)
			{
				triangles[tris++] = r * iResX + c;
				triangles[tris++] = (r + 1) * iResX + c;
				triangles[tris++] = r * iResX + c + 1;
				
				triangles[tris++] = (r + 1) * iResX + c;
				triangles[tris++] = (r + 1) * iResX + c + 1;
				triangles[tris++] = r * iResX + c + 1;
			}
		}
		
		// internal render-mesh creation
		mesh.Clear();
		
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoords;
		
		
		mesh.RecalculateNormals();
		
		// tangents
		if(tangents)
		{
			mesh.tangents = tangentsWR;
		}
		
		// colors
		mesh.colors = allignedColors;
		
		
		return mesh;
	}
	
	/// <summary>
	/// The bands are inclusive on the upper bound, so a height of exactly 200 is green.
	/// </summary>
	public static Color ColorFromHeight(float height) {
		if (height <= 0) {
			return Color.blue;
		} else if (height <= 200) {
			return Color.green;
		} else if (height <= 1000) {
			return Color.yellow;
		} else if (height <= 3000) {
			// Same value as Color.yellow, so the 1000 to 3000 band looks the same as the band
			// below it.
			return new Color(1, 1, 0, 1);
		} else {
			return Color.white;
		}
	}
	
	/// <summary>
	/// Finds the triangle of the mesh grid that lies at the given normalized position.
	/// </summary>
	private Triangle GetTriangleAtUV(Vector2 posUv, Vector2 meshRes) {
		posUv.x = Mathf.Clamp01(posUv.x);
		posUv.y = Mathf.Clamp01(posUv.y);
		int resX = (int)meshRes.x;
		int resY = (int)meshRes.y;
		// Maps 0..1 onto vertex coordinates. Example: u = 0.5 on a 9-wide grid gives gridX = 4.
		float gridX = posUv.x * (resX - 1);
		float gridY = posUv.y * (resY - 1);
		int ceilX = Mathf.CeilToInt(gridX);
		int ceilY = Mathf.CeilToInt(gridY);
		int floorX = Mathf.FloorToInt(gridX);
		int floorY = Mathf.FloorToInt(gridY);
		int baseIndex = floorX + resX * floorY;
		// Per-cell fractions, so the half-split test is in cell units.
		Vector2 localUv = new Vector2(gridX - floorX, gridY - floorY);
		Triangle triangle = new Triangle();
		if (localUv.x + localUv.y <= 1f) {
			triangle.SetIndices(baseIndex, ceilX + resX * floorY, floorX + resX * ceilY);
		} else {
			triangle.SetIndices(ceilX + resX * floorY, ceilX + resX * ceilY, floorX + resX * ceilY);
		}
		triangle.SetVertices(vertices);
		triangle.SetNormals(normals);
		triangle.SetUv(uv);
		return triangle;
	}
	
	public delegate Vector3 DisplacementFunction(Vector2 uv, float height);
	public delegate Vector3 DisplacementFunction2(Vector3 position);
	public delegate bool SplitPredicate(Vector2 uv, float height);
	
	public enum TriangulationMode {
		TopToBottom,
		BottomToTop
	}
	
	/// <summary>
	/// A simple structure that represents an individual triangle. It's only meant to be used
	/// internally, and makes working with individual triangles easier.
	/// </summary>
	private struct Triangle {
		#region indices
		public int i0, i1, i2;
		public void SetIndices(int a, int b, int c) {
			i0 = a;
			i1 = b;
			i2 = c;
		}
		#endregion
		#region vertices
		public Vector3 v0, v1, v2;
		public void SetVertices(Vector3[] buffer) {
			v0 = buffer[i0];
			v1 = buffer[i1];
			v2 = buffer[i2];
		}
		public Vector3 GetInterpolatedVertex(Vector2 uv) {
			// uv.x and uv.y weight v0 and v1, and the remainder weights v2.
			return uv.x * v0 + uv.y * v1 + (1 - uv.x - uv.y) * v2;
		}
		#endregion
		#region normals
		public Vector3 n0, n1, n2;
		public void SetNormals(Vector3[] buffer) {
			n0 = buffer[i0];
			n1 = buffer[i1];
			n2 = buffer[i2];
		}
		public Vector3 GetFlatNormal() {
			Vector3 normal = Vector3.Cross(v1 - v0, v2 - v0);
			normal.Normalize();
			return normal;
		}
		public void CalculateNormals() {
			n0 = GetFlatNormal();
			n1 = n0;
			n2 = n0;
		}
		public Vector3 GetInterpolatedNormal(Vector2 uv) {
			return uv.x * n0 + uv.y * n1 + (1 - uv.x - uv.y) * n2;
		}
		#endregion
		#region uv
		public Vector2 uv0, uv1, uv2;
		public void SetUv(Vector2[] buffer) {
			uv0 = buffer[i0];
			uv1 = buffer[i1];
			uv2 = buffer[i2];
		}
		public Vector3 GetInterpolatedUV(Vector2 uv) {
			return uv.x * uv0 + uv.y * uv1 + (1 - uv.x - uv.y) * uv2;
		}
		#endregion
		
		public Vector3 ProjectPointOnTrianglePlane(Vector3 point) {
			Vector3 normal = GetFlatNormal();
			// Moves the point along the unit face normal by its signed distance to the plane
			// through v0.
			return point + Vector3.Dot(v0 - point, normal) * normal;
		}
		
		public Vector2 GetProjectedPointUv(Vector3 projected) {
			Vector3 result = Vector2.zero;
			
			// Cramer's rule in the XZ plane only; it divides by zero when the triangle's XZ
			// projection is degenerate, as it is for a vertical triangle.
			result.x = 
				(projected.x*v1.z-projected.x*v2.z  -  v1.x*projected.z+v1.x*v2.z + v2.x*projected.z-v2.x*v1.z)
					/(v0.x*v1.z-v0.x*v2.z-v1.x*v0.z+v1.x*v2.z+v2.x*v0.z-v2.x*v1.z);
			
			result.y = 
				(v0.x*projected.z-v0.x*v2.z  -  projected.x*v0.z+projected.x*v2.z + v2.x*v0.z-v2.x*projected.z)
					/(v0.x*v1.z-v0.x*v2.z-v1.x*v0.z+v1.x*v2.z+v2.x*v0.z-v2.x*v1.z);
			
			return result;
		}
		
		/// <summary>
		/// Given a point in space, finds the closest point laying on the triangle's plane,
		/// then gets its projected 2D coordinate, clamps it into the triangle, and gets the vertex that
		/// lays on that normalized 2D coordinate.
		/// </summary>
		public Vector3 ClosestPointOnTriangle(Vector3 point) {
			// get the vertex on the surface
			Vector3 surface = ProjectPointOnTrianglePlane(point);
			// convert to UV
			Vector2 uv = GetProjectedPointUv(surface);
			// Clamps the weights into the triangle, so the remaining weight stays non-negative
			// and all three sum to 1.
			uv.x = Mathf.Clamp01(uv.x);
			uv.y = Mathf.Clamp01(uv.y);
			if (uv.x + uv.y > 1f) {
				uv /= (uv.x + uv.y);
			}
			// get the interpolated vertex from uv
			return GetInterpolatedVertex(uv);
		}
		
		public void Draw(Transform t) {
		}
	}
	
	/// <summary>
	/// Single bits so sides can be combined with |.
	/// </summary>
	public enum MergeSide {
		None=0,
		Top=1<<0,
		Right=1<<1,
		Bottom=1<<2,
		Left=1<<3
	};
	
	#region private variables
	private Virtual2DGrid grid;
	private Vector2i vertRes=Vector2i.zero;
	private Vector2i quadRes=Vector2i.zero;
	private int virtualVertexCount;
	private int virtualIndexCount;
	private int totalVertexCount;
	private int virtualQuadsCount;
	private int totalQuadsCount;
	private int indexCount;
	private int currTris;
	private int[] newTriangles;
	private Vector2 areaCorner=Vector2.zero;
	private Vector2 areaToSubstract=Vector2.zero;
	private Vector2i startCoords=Vector2i.zero;
	private Vector2i endCoords=Vector2i.zero;
	private Vector2i diff=Vector2i.zero;
	#endregion
}
