/*
 * Value type for a four-cornered patch whose corners run around in order, with each edge going
 * from one corner to the next. It derives corner normals from the two edges that meet at a corner.
 * It maps a uv pair onto the surface by splitting the patch along the diagonal from vertex 1 to
 * vertex 3. Perimeter and area are cached until the shape changes.
 */
using UnityEngine;
using System ;

[Serializable]
 
public struct  TerrainQuad
{
	const int antiDiagVert0 =  0;
	const int antiDiagVert2 =  2;
	
	/// <summary>
	/// Copies of the struct share this array, so scaling one copy moves the vertices of every copy
	/// while their cached perimeter and area stay as they were.
	/// </summary>
	public Vector3[] vertices;
	
	static Vector3 v3right = Vector3.right;
	static Vector3 v3up = Vector3.up;
	static Vector3 v3forward = Vector3.forward;
	 
	private int floorx;
	private int floory;
	private int ceilx;
	private int ceily;
	 
	
	public Vector3[] normals;
	
	public float perimeter;
	public float area;
	 
	private Vector3 work1;
	private Vector3 work2;
	 

	public TerrainQuad (Vector3[] vert)
	{
		SetVertices (vert);
	}
	
	/// <summary>
	/// Copies the four points into a new array so later edits to the caller's array do not move the
	/// quad; any other length throws.
	/// </summary>
	public void SetVertices (Vector3[] vert)
	{
		if (vert.Length == 4)
		{
			vertices = new Vector3[4];
			for (int i = 0; i < 4 ; i++)
			{
				vertices [i] = Vector3.zero;
				vertices [i].Set (vert [i].x, vert [i].y, vert [i].z);
			} 
			
			perimeter = 0;
			area = 0;
		} else
		{
			throw new Exception("Invalid quad data!");
		} 
	} 
	
	public void SetDataIndices (int fx, int fy, int cx, int cy)
	{
		floorx = fx;
		floory = fy;
		ceilx = cx;
		ceily = cy;
	}
	
	public Vector3 GetVertexX (int vertIndex)
	{
		return  GetSide (vertIndex);
	}
	
	public Vector3 GetVertexZ (int vertIndex)
	{
		// Returns the edge from this vertex back to the previous one; for vertex 0 that is
		// vertices[3] minus vertices[0].
		return  -GetSide ((vertIndex + 3) % 4);
	}
	
	public Vector3 GetVertexNormal (int vertIndex)
	{
		work1 = GetVertexZ(vertIndex);
		work2 = GetVertexX(vertIndex);
		// Component form of Cross(Z edge, X edge). On the unit square (0,0,0), (1,0,0), (1,0,1),
		// (0,0,1), vertex 0 gets Cross((0,0,1), (1,0,0)) = (0,1,0).
		Vector3 cross = v3right * (work1.y * work2.z - work1.z * work2.y)
							- v3up * (work1.x * work2.z - work1.z * work2.x)
								+ v3forward * (work1.x * work2.y - work1.y * work2.x);
		
		cross.Normalize();
		return cross;
	}
	
	public Vector3 GetSide (int sideIndex)
	{
		return   vertices [(sideIndex + 1) % 4] - vertices [sideIndex];
	} 
	
	public Vector3 GetPoint (float uvx, float uvy)
	{
		uvx = Mathf.Clamp01 (uvx);
		uvy = Mathf.Clamp01 (uvy);
		
		Vector3 point;
		int startingVertex;
		
		// Points past the diagonal are measured from vertex 2 with flipped uv. On that unit
		// square, (0.75, 0.75) becomes (0.25, 0.25) from (1,0,1) and lands at (0.75,0,0.75).
		if (uvx + uvy <= 1.0f)
		{
			startingVertex = antiDiagVert0;
	  
		} else
		{
			startingVertex = antiDiagVert2;
			uvx = 1.0f - uvx;
			uvy = 1.0f - uvy;
		} 
		
		
		point = vertices [startingVertex] + GetVertexX (startingVertex) * uvx + GetVertexZ (startingVertex) * uvy;
		 
		return point;
	}
	
	 public Vector3 GetPointNormal (float uvx, float uvy)
	 {
			uvx = Mathf.Clamp01 (uvx);
			uvy = Mathf.Clamp01 (uvy);

			float s = (uvx + uvy);
			
			// The weight s runs from 0 to 2, giving the vertex 0 normal at s = 0, the vertex 2
			// normal at s = 2 and their average at s = 1; the blend is not renormalized.
			return (GetVertexNormal (0) * (2.0f - s) + GetVertexNormal (2) * s) * (0.5f); // average it out
		}
		
		public  Vector3 GetCenter ()
		{
			// The uv pair (0.5, 0.5) lies on the diagonal, so this returns the midpoint of
			// vertices 1 and 3.
			return  GetPoint (0.5f, 0.5f);
		}
		
		public  float GetPerimeter ()
		{
			
	
			// Zero marks the cache as empty, so a quad with zero perimeter sums its sides again on
			// every call.
			if (perimeter == 0)
			{
				for (int i = 0; i < 4; i++) 
				{
					perimeter += GetSide (i).magnitude;
				}
			} 
	  
			return perimeter;
		} 
		
		public float GetArea ()
		{
			Vector3 s1 = GetSide (0);
	    
			// If didn't compiute the area, will in this step : 
			if (area == 0)
			{
				Vector3 p0 = vertices [0];
				Vector3 p1 = vertices [1];
				Vector3 p2 = vertices [2];
				Vector3 p3 = vertices [3];
	      
	      
				Vector3 d1 = p2 - p0;
				Vector3 d2 = p3 - p1;
	       
				// Taking away each diagonal's part along side 0 leaves the offsets of p2 and p3
				// from the line of side 0; the unit square gives 1 * (1 + 1) * 0.5 = 1.
				Vector3 d1Proj = p0 + Vector3.Project (d1, s1);
				Vector3 d2Proj = p1 + Vector3.Project (d2, s1);
				 
				Vector3 usefullD1 = p2 - d1Proj;
				Vector3 usefullD2 = p3 - d2Proj;
	      
				// area of two triangles : 
				area = s1.magnitude * (usefullD1.magnitude + usefullD2.magnitude) * 0.5f;
			}
			return area;
		}

		public void Scale (float times)
		{
			ScaleFromPoint (GetCenter (), times);
		}
		
		public void ScaleFromVertex (int vertexIndex, float times)
		{
			ScaleFromPoint (vertices [vertexIndex], times);
		}
		
		public void ScaleFromPoint (Vector3 point, float times)
		{
			for (int i = 0; i < 4 ; i++)
			{
				// Each vertex moves along its line from the given point, so a factor of 2 doubles
				// every distance to it; the caches are then cleared so they are recomputed.
				vertices [i] = point + (vertices[i] - point) * times;
			} 
			
			perimeter = 0;
			area = 0;
		}  

	 
		public void Draw (Vector3 worldPos, float normalMultiplier, Color color, float time)
		{
			 
		}
		 
		public void Draw (Vector3 worldPos, float normalMultiplier, Color color)
		{
			 
		} 
} 
