using UnityEngine;


public class FMeshMemoryTest : MonoBehaviour
{
	public int nMesh;
	public int nVertices;
	
	protected Mesh[] meshBuffer;
	protected Vector3[] vertexBuffer;
	
	CombineInstance[]  combineBuffer ;
	Mesh combine = null;
	 
	
	Vector3[] vbo ;

	void Start ()
	{
		// Buffers are sized from the inspector values once at start, so later changes to nMesh or
		// nVertices are not picked up.
		meshBuffer = new Mesh[nMesh];
		vertexBuffer = new Vector3[nVertices];
		 
		combineBuffer = new CombineInstance[nMesh];
		combine = new Mesh ();
		combine.MarkDynamic ();
		
		// One flat vertex array holds every mesh back to back, so mesh i fills the range starting
		// at i * nVertices.
		vbo = new Vector3[nMesh * nVertices];   
	} 
		
	void TestDestroyAndRecrate_Create ()
	{
		Mesh currMesh = null;
		for (int i = 0; i < nMesh; i++)
		{
			currMesh = new Mesh ();
			currMesh.MarkDynamic ();
			//Allocate the memory
			 
			for (int j = 0; j < nVertices; j++)
			{
				//initializeToZero
				vertexBuffer [j] = Vector3.zero;
			}
			// Every mesh receives its own copy of the shared scratch array, so each mesh holds
			// nVertices vertices.
			currMesh.vertices = vertexBuffer;
			meshBuffer [i] = currMesh;
			
			
		}
		
	}
	
	 
	void TestDestroyAndRecrate_Destroy ()
	{
		//Free Memory
		for (int i = 0; i < nMesh; i++)
		{
			// Meshes are engine objects, so they stay in memory until they are destroyed
			// explicitly; dropping the reference is not enough.
			Destroy (meshBuffer [i]);
		}
		
	}
	
	void TestAssignOnly ()
	{
		Mesh currMesh = null;
		for (int i = 0; i < nMesh; i++)
		{
			currMesh = meshBuffer [i];
			// Meshes are created only on the first pass and reused on later passes, so repeated
			// runs only reassign vertex data.
			if (currMesh == null)
			{
				//Allocate the memory
				currMesh = new Mesh ();
				currMesh.MarkDynamic ();
			}
			 
			//Comment this for loop for iPhone test 
			//On iPhone this will help to show the differences between opengl/opengl-es memory allocation
			for (int j = 0; j < nVertices; j++)
			{
				//initializeToZero
				vertexBuffer [j] = Vector3.zero;
			}
			 
			currMesh.vertices = vertexBuffer;
			meshBuffer [i] = currMesh;  //When finish, we better free all this memory
		}
	}
	
	 
	void TestCombine ()
	{
		Mesh currMesh = null;
		for (int i = 0; i < nMesh; i++)
		{
			currMesh = meshBuffer [i];
			if (currMesh == null)
			{
				//Allocate the memory
				currMesh = new Mesh ();
				currMesh.MarkDynamic ();
			}
			 
			//Comment this for loop for iPhone test
			//On iPhone this will help to show the differences between opengl/opengl-es memory allocation
			for (int j = 0; j < nVertices; j++)
			{
				//initializeToZero
				vertexBuffer [j] = Vector3.zero;
			}
		 
			currMesh.vertices = vertexBuffer;
			meshBuffer [i] = currMesh;  //When finish, we better free all this memory
			 
			 
			CombineInstance combItem;
			combItem = new CombineInstance ();
			combItem.mesh = currMesh;
			// An identity transform, so the combined mesh keeps the source positions unchanged.
			combItem.transform = Matrix4x4.TRS(Vector3.zero,Quaternion.identity,Vector3.one);
			combineBuffer[i] = combItem;
		}
		
		combine.CombineMeshes (combineBuffer);
		
		 
	}
	
	 
	void TestCustomCombine ()
	{ 
		//allocate memory
		for (int i = 0; i < nMesh; i++)
		{
			int start = i * nVertices;
			int end = start + nVertices;

			Matrix4x4 tm = Matrix4x4.TRS(Vector3.zero,Quaternion.identity,Vector3.one);
			
			for (int j = start; j < end; j++)
			{
				// Multiplying zero by an identity matrix always gives zero; this loop measures the
				// cost of the transform and write, not the result.
				vbo [j] = tm.MultiplyPoint3x4 (Vector3.zero);
			}
		}
		
		// A single assignment uploads all nMesh * nVertices vertices in one call.
		combine.vertices = vbo; //Assign buffer
		
	}

}
