/*
 * A MonoBehaviour that blends a height stack of single-channel maps the way FMultidimensionalMap
 * does, but with no wind check and no divider. Awake computes the rectangle's far edges and can
 * process the images. While readFromTracker is on, Update samples at the tracker's position every
 * frame and stores the result in trackerValue. Compared with FMultidimensionalMap, bounds are
 * exclusive, cell indices are rounded, and a missing lower map always reads 0.
 */
using UnityEngine;
/// <summary>
/// Multidimensional terrain heightmap reader. Was prepared to read collisions and wind data for leaf 
/// </summary>
public class FMultidimensionalMapReader : MonoBehaviour {

    public string            mapName;
   
   
    public FMultidimensionalMapSingleChannel[]            maps;
    public FMapChannel wantedMapChannel;
    public Rect mapRect;
    public float mapMaxHeight;
    public float mapMinHeight;

    public int mapSideRes;

    
    private float xSideEnd;
    private float ySideEnd;
    public bool processImagesOnAwake;

    public Transform trackerObj;
    public bool readFromTracker;
    public float trackerValue;

    private Vector2 mapCoords;
    private int topId;
    private int lowId;

    private float lowData;
    private float topData;

    private float topElev;
    private float lowElev;

    private float elevDelta;
    private float elevRPos;
    private float elevMultiplier;

    /// <summary>
    /// With processImagesOnAwake off, mapSideRes keeps its inspector value; with it on, maps needs
    /// at least one entry.
    /// </summary>
    public void Awake()
    {
        ProcessRect();
        if (processImagesOnAwake)
        {
            for (int i = 0; i < maps.Length; i++)
            {
                maps[i].wantedChannel = this.wantedMapChannel;
                maps[i].ProcessImage();
            }
            mapSideRes = maps[0].dataSide;
        }
        
    }

    void ProcessRect()
    {
        xSideEnd = mapRect.x + mapRect.width;
        ySideEnd = mapRect.y + mapRect.height;
    }

    public void Update()
    {
         if (readFromTracker)
            {
                if (trackerObj != null)
                {
                    trackerValue = Read(trackerObj.position);
                }
            }
    }

    public float Read(Vector3 position)
    {
       mapCoords = CheckPosition(position);
        // CheckPosition gives (-1,-1) outside the rectangle; inside, the strict bounds keep u
        // above 0, so only outside points are rejected.
        if(mapCoords.x>0)
        {
            // Rounds to the nearest cell: with side 256, u 0.5 gives 127.5, which rounds to 128.
            int mapCoordsIntx = Mathf.RoundToInt(mapCoords.x*(mapSideRes-1));
            int mapCoordsInty = Mathf.RoundToInt(mapCoords.y * (mapSideRes - 1));
            return GetData(mapCoordsIntx, mapCoordsInty, position.y);
        }
        else
        {
            //position outside area
            return 0f;
        }
    }

    public Vector2 CheckPosition( Vector3 position)
    {
         Vector2 mapCoords = (Vector2)Vector3.one;
         // The comparisons are strict, so a point exactly on the rectangle's edge counts as
         // outside.
         if (position.x > mapRect.x && position.x < xSideEnd && position.z > mapRect.y && position.z < ySideEnd)
         {

             mapCoords.x = (position.x - mapRect.x) / mapRect.width;

             mapCoords.y = (position.z - mapRect.y) / mapRect.height;
             return mapCoords;
         }
         else
         {
             return -mapCoords;
         }
    }


    public float GetData(int x, int y, float altitude)
    {

            

            // The same search as in FMultidimensionalMap: the nearest heights strictly above and
            // below the altitude, skipping any map at exactly that height.
            topId = -1;
            lowId = -1;
            for (int i = 0; i < maps.Length; i++)
            {
                if (topId != -1)
                {
                    if (maps[i].height > altitude && maps[i].height < maps[topId].height)
                    {
                        topId = i;
                    }
                }
                else
                {
                    if (maps[i].height > altitude)
                        topId = i;
                }


                if (lowId != -1)
                {
                    if (maps[i].height < altitude && maps[i].height > maps[lowId].height)
                    {
                        lowId = i;
                    }
                }
                else
                {
                    if (maps[i].height < altitude)
                        lowId = i;
                }
            }

            if (topId == -1)
            { topData = 0;
            topElev = mapMaxHeight; }
            else
            { topData = maps[topId].GetData(x, y);
            topElev = maps[topId].height;
            }

            // With nothing below, the low end is 0 at mapMinHeight, so values fade toward 0 going
            // down.
            if (lowId == -1)
            {
                lowData = 0;
            lowElev = mapMinHeight;
            }
            else
            {
                lowData = maps[lowId].GetData(x, y);
            lowElev = maps[lowId].height;
            }

            
           
            
            // Example: heights 0 and 10 holding 50 and 150, read at altitude 5, give a multiplier
            // of 0.5 and a result of 100.
            elevDelta = topElev - lowElev;
            elevRPos = altitude - lowElev;
            elevMultiplier = (elevRPos / elevDelta);


      float result = (float)lowData * (1 - elevMultiplier) + (float)topData * (elevMultiplier);


            return result;
      
    }
}
