/*
 * Samples a stack of single-channel maps spread over heights as one volume over a world rectangle.
 * GetUV turns a world x/z position into 0..1 map coordinates. GetData finds the nearest map below
 * and above the query altitude and blends their cell values linearly by height, and the read
 * methods divide the result by dataDivider. With a wind vector, a cell walk upwind on one of the
 * maps can return 0 when it meets an empty cell. Setup must run before any read, because it
 * computes the rectangle's far edges.
 */
using UnityEngine;
[System.Serializable]
public class FMultidimensionalMap
{
    public string mapName;


    /// <summary>
    /// Every map carries its own height and is indexed with the same cell coordinates, so the maps
    /// are expected to share one resolution.
    /// </summary>
    public FMultidimensionalMapSingleChannel[] maps;
    public FMapChannel wantedMapChannel;
    public Rect mapRect;
    /// <summary>
    /// Elevations used for the missing end when no map lies above or below the altitude.
    /// </summary>
    public float mapMaxHeight;
    public float mapMinHeight;

    /// <summary>
    /// Cells per side, used to turn map coordinates into indices; ProcessImages replaces it with
    /// the first map's dataSide.
    /// </summary>
    public int mapSideRes;
    /// <summary>
    /// Decides lowData when no map lies below the altitude.
    /// </summary>
    public FMultidimensionalMapBottomHandling bottomHandling;
    
    public FMultidimensionalMapRay directionRayCheck;
    /// <summary>
    /// Length in cells of the upwind check.
    /// </summary>
    public int rayLength;

    
    private float xSideEnd;
    private float ySideEnd;
    /// <summary>
    /// Divides every read result; with 255, a blended value of 255 reads as 1.
    /// </summary>
    public float dataDivider = 255f;
    public bool processImagedOnSetup = false;



    /// <summary>
    /// Scratch fields that each read overwrites and keeps between calls.
    /// </summary>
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
    /// The rectangle's ends are always computed here. Images are processed only when
    /// processImagedOnSetup is on; otherwise the maps are used as they are.
    /// </summary>
    public void Setup()
    {
        
        

      
        ProcessRect();
        if (processImagedOnSetup)
            ProcessImages();

        

    }

    void ProcessRect()
    {
        xSideEnd = mapRect.x + mapRect.width;
        ySideEnd = mapRect.y + mapRect.height;
    }

    /// <summary>
    /// Each map gets the wanted channel before it is processed. The method reads maps[0], so at
    /// least one map is needed.
    /// </summary>
    void ProcessImages()
    {
        for (int i = 0; i < maps.Length; i++)
        {
            maps[i].wantedChannel = this.wantedMapChannel;
            maps[i].ProcessImage();
        }
        mapSideRes = maps[0].dataSide;
    }

    /// <summary>
    /// Calls ClearImage on each map; mapSideRes keeps its current value.
    /// </summary>
    public void ClearImages()
    {
        for (int i = 0; i < maps.Length; i++)
        {
            
            maps[i].ClearImage();
        }
    }

  

    public float ReadAtWorldPosition(Vector3 position)
    {
          // The cell is the floor of uv times (side - 1). For example, with side 256, u 0.5 gives
          // cell 127 and u 1 gives 255, the last cell.
          mapCoords = GetUV(position);
        // GetUV returns (-1,-1) outside the rectangle, so a negative x marks a miss and the read
        // returns 0.
        if (mapCoords.x >= 0)
        {
            
            int mapCoordsIntx = Mathf.FloorToInt(mapCoords.x * (mapSideRes-1));
            int mapCoordsInty = Mathf.FloorToInt(mapCoords.y * (mapSideRes-1));
            
                return GetData(mapCoordsIntx, mapCoordsInty, position.y)/dataDivider;
           
        }
        else
        {
            //position outside area
            return 0f;
        }
    }

    /// <summary>
    /// The same read with wind: a non-zero windVector enables the upwind check chosen by
    /// directionRayCheck, and debug logs the walk.
    /// </summary>
    public float ReadAtWorldPosition(Vector3 position, Vector3 windVector, bool debug)
    {
        mapCoords = GetUV(position);
        if (mapCoords.x >= 0)
        {

            int mapCoordsIntx = Mathf.FloorToInt(mapCoords.x * (mapSideRes - 1));
            int mapCoordsInty = Mathf.FloorToInt(mapCoords.y * (mapSideRes - 1));

            return GetData(mapCoordsIntx, mapCoordsInty, position.y, windVector, debug) / dataDivider;
        }
        else
        {
            //position outside area
            return 0f;
        }
    }

    /// <summary>
    /// The rectangle's x and y stand for world x and z, and its edges are inclusive. Example:
    /// mapRect (100,200,50,50) and a position with x 125 and z 210 give (0.5, 0.2). Outside the
    /// rectangle, Vector3.one is cast to (1,1) and negated.
    /// </summary>
    public Vector2 GetUV(Vector3 position)
    {

      
        Vector2 mapCoords = (Vector2)Vector3.one;
        if (position.x >= mapRect.x && position.x <= xSideEnd && position.z >= mapRect.y && position.z <= ySideEnd)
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

      
        
        // A zero wind vector skips the ray check.
        return GetData(x, y, altitude, Vector3.zero, false);
        
    }
    public float GetData(int x, int y, float altitude, Vector3 windDir, bool debug)
    {



        // topId ends as the map with the lowest height strictly above the altitude, and lowId as
        // the map with the highest height strictly below it; a map exactly at the altitude is in
        // neither. Example: heights 0, 10 and 20 with altitude 12 give low 10 and top 20.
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

        // With nothing above, the top end reads 0 at mapMaxHeight, so values fade toward 0 going
        // up.
        if (topId == -1)
        { topData = 0;
        topElev = mapMaxHeight; }
        else
        { topData = maps[topId].GetData(x, y);
        topElev = maps[topId].height;
        }

        // With nothing below, the low end sits at mapMinHeight. It holds either the top value,
        // which gives a constant result all the way down, or 0.
        if (lowId == -1)
        {
            switch (bottomHandling)
            {
                case FMultidimensionalMapBottomHandling.UseTopMapValue: lowData = topData; break;
                case FMultidimensionalMapBottomHandling.UseZero: lowData = 0; break;
            }
            
        
        lowElev = mapMinHeight;
        }
        else
        {
            lowData = maps[lowId].GetData(x, y);
        lowElev = maps[lowId].height;
        }


        float result;

        //after getting data we may check for wind;
        float direction = 1f;
        //do this only if windVector is not zero
        if ( windDir != Vector3.zero)
        {

            // The ray vector is the normalized wind on x/z, scaled to rayLength and rounded. For
            // example, wind (1,0,1) with rayLength 10 gives (7,7).
            Vector2i rayDir = new Vector2i(Mathf.RoundToInt(windDir.normalized.x * rayLength),
                                            Mathf.RoundToInt(windDir.normalized.z * rayLength));
           
            // LowerMap and TopMap check the named map and fall back to the other one when it is
            // missing. Average and None leave direction at 1.
            switch (directionRayCheck)
            {
                case FMultidimensionalMapRay.None: direction=1f; break;
                case FMultidimensionalMapRay.LowerMap:
                    if (lowId >= 0)
                    {

                        direction = CheckRayCollisionOnMap(maps[lowId], new Vector2i(x, y), rayDir, rayLength,debug);

                    }
                    else
                    {
                        if (topId >= 0)
                        {
                            //if we will not get the map correct use the top map;
                            direction = CheckRayCollisionOnMap(maps[topId], new Vector2i(x, y), rayDir, rayLength, debug);

                        }

                    }; break;
                case FMultidimensionalMapRay.Average: break;
                case FMultidimensionalMapRay.TopMap:

                    if (topId >= 0)
                    {

                        direction = CheckRayCollisionOnMap(maps[topId], new Vector2i(x, y), rayDir, rayLength, debug);

                    }
                    else
                    {
                        if (lowId >= 0)
                        {
                            //if we will not get the map correct use the lower map;
                            direction = CheckRayCollisionOnMap(maps[lowId], new Vector2i(x, y), rayDir, rayLength, debug);

                        }

                    }; break;
                         
            }
            // A blocked ray returns 0 at once and skips the height blend.
            if (direction == 0)
            {
                if(debug)
                    Debug.Log("Coll");

                return direction;
            }
        }



        // Linear blend by relative altitude. Example: a low map at height 10 holding 100 and a top
        // map at 20 holding 200, read at altitude 12, give a multiplier of 0.2, so 100*0.8 +
        // 200*0.2 = 120.
        elevDelta = topElev - lowElev;
        elevRPos = altitude - lowElev;
        elevMultiplier = (elevRPos / elevDelta);


        result = (float)lowData * (1 - elevMultiplier) + (float)topData * (elevMultiplier);

        
        return result;

    }

    /// <summary>
    /// Walks cells from pos in the direction opposite to dir, that is upwind, in integer steps like
    /// a line drawing. The longer axis advances on every iteration and the shorter one once per
    /// slaveAxisRatio steps. It returns 0 as soon as a visited cell holds 0, and 1 otherwise.
    /// </summary>
    private float CheckRayCollisionOnMap(FMultidimensionalMapSingleChannel map, Vector2i pos, Vector2i dir, int rayLength, bool debug)
    {

        
        Vector2i targetPoint = pos - dir ;
        if (debug)
            Debug.Log("dir  = " + dir + " tgtPoint " + targetPoint);

        bool yAxisBigger = false;
        if (Mathf.Abs(dir.y) > Mathf.Abs(dir.x))
            yAxisBigger = true;
       
        // Steps on the long axis for each step on the short one, rounded. When the short component
        // is zero this ratio is never consulted, because that axis has no steps to take.
        int slaveAxisRatio = 0;

        if(yAxisBigger)
        {
            slaveAxisRatio = Mathf.RoundToInt( (float)Mathf.Abs(dir.y) / (float)Mathf.Abs(dir.x));
        }
        else
        {
            slaveAxisRatio = Mathf.RoundToInt( (float)Mathf.Abs(dir.x) / (float)Mathf.Abs(dir.y) );
        }

        int slaveAxisTick = 0;

        Vector2i curPos = new Vector2i(0,0);
        Vector2i curDif = new Vector2i(0,0);
       
        int absDirX = 0;
        int dirXSign = 1;
        if (dir.x > 0 || dir.x < 0)
        {
            absDirX = Mathf.RoundToInt(Mathf.Abs(dir.x));
            
                dirXSign = (int)Mathf.Sign(dir.x);
        }

        int absDirY = 0;
        int dirYSign = 1;
        if (dir.y > 0 || dir.y <0 )
        {
            
            absDirY = Mathf.RoundToInt(Mathf.Abs(dir.y));
            
                dirYSign = (int)Mathf.Sign(dir.y);
        }



        Vector2i cPos = new Vector2i(0,0);


        int data;
        bool dataCollisionFound = false;
        bool mapSizeBreak=false;

        int safetyIteration = 0;
        int withinPair = 0;
        if (debug)
        {
            Debug.Log("pos = " + pos +"dir  = "+dir+" tgtPoint "+targetPoint+" absDirY = "+ absDirY + " absDirX " +absDirX);
        }



        // The walk stops when both axes have reached the end, after 150 iterations, or one read
        // after a bounds failure.
        while (curPos.x <=absDirX && curPos.y <= absDirY && safetyIteration < 150)
        {
            safetyIteration++;

            withinPair = 0;
            curDif.x =curPos.x*dirXSign;
            curDif.y = curPos.y*dirYSign;
            
            cPos.x = pos.x - curDif.x;

            cPos.y = pos.y - curDif.y;
            
            data = map.GetData(cPos.x, cPos.y);
            if(debug)
                Debug.Log("actualC = "+cPos);
            if (data == 0)
            {
                dataCollisionFound = true;
                break;
            }
            if (mapSizeBreak)
                break;
            if (yAxisBigger)
            {
                if (curPos.x < absDirX && slaveAxisTick == slaveAxisRatio )
                {
                    // Before an axis advances, the current cell's coordinate on that axis must lie
                    // within 0 to dataSide-2. Otherwise mapSizeBreak ends the walk on the next
                    // iteration, after one more read.
                    if(pos.x - curDif.x >= 0 && pos.x - curDif.x < (map.dataSide-1))
                    {
                        curPos.x++;
                        slaveAxisTick = 0;
                    }
                    else
                        mapSizeBreak = true;
                }
                else
                {
                    withinPair++;
                }
                if (curPos.y < absDirY )
                {
                    if(pos.y - curDif.y >= 0 && pos.y - curDif.y < (map.dataSide-1))
                {
                    curPos.y++;
                    slaveAxisTick++;
                }
                else
                    mapSizeBreak = true;
                }
                else
                {
                    withinPair++;
                }
            }
            else
            {
                
                // Example: dir (4,2) gives a ratio of 2, and the offsets read are (0,0), (1,0),
                // (2,1), (3,1) and (4,2), each subtracted from pos with dir's signs; on the fifth
                // iteration both axes are done.
                if (curPos.x < absDirX)
                {
                    if (pos.x - curDif.x >= 0 && pos.x - curDif.x < (map.dataSide - 1))
                    {
                        curPos.x++;
                        slaveAxisTick++;
                    }
                    else
                        mapSizeBreak = true; }
                else
                {
                    withinPair++;  
                }
                if (curPos.y < absDirY  && slaveAxisTick == slaveAxisRatio )
                {
                    if (pos.y - curDif.y >= 0 && pos.y - curDif.y < (map.dataSide - 1))
                    {
                        curPos.y++;
                        slaveAxisTick = 0;
                    }
                    else
                        mapSizeBreak = true; }
                else
                {
                    withinPair++;
                    
                }
            }


            
            
           
            
            // Both axes have finished, each adding one to withinPair.
            if (withinPair == 2)
                break;
        }


        if (dataCollisionFound)
        {
            return 0f;
        }
        else
            return 1f;
    }

    Vector2i GetTargetPoint(FMultidimensionalMapSingleChannel map, Vector2i pos, ref Vector2i dir, int rayLength)
    {
        Vector2i targetPoint = new Vector2i(pos.x - dir.x, pos.y - dir.y);

        int tgtPointXShiftToFit =0;
        int tgtPointYShiftToFit = 0;
        Vector2i wantedDir = new Vector2i(dir.x, dir.y);

        if (targetPoint.x > map.dataSide)
        {
            tgtPointXShiftToFit = targetPoint.x - map.dataSide;
        }
        else {
            if (targetPoint.x < 0)
            {
                tgtPointXShiftToFit = targetPoint.x; // this is small hack (since targeting tgtX < 0)
                                                        // we will start async
            }
        }

        if (targetPoint.y > map.dataSide)
        {
            tgtPointYShiftToFit = targetPoint.y - map.dataSide;
        }
        else
        {
            if (targetPoint.y < 0)
            {
                tgtPointYShiftToFit = targetPoint.y; // this is small hack (since targeting tgtY < 0)
                                                        // we will start async
            }
        }



        wantedDir.x = dir.x - tgtPointXShiftToFit;
        if (tgtPointYShiftToFit != 0)
           wantedDir.x += Mathf.RoundToInt( (float )dir.x * ((float)tgtPointYShiftToFit/(float)dir.y * ((float)dir.x/(float)dir.y)));

        wantedDir.y = dir.y - tgtPointYShiftToFit;
      
        if (tgtPointXShiftToFit != 0)
            wantedDir.y += Mathf.RoundToInt( (float)dir.y * ((float)tgtPointXShiftToFit/(float)dir.x * ((float)dir.y/(float)dir.x)));

        targetPoint = pos - wantedDir;

        dir = wantedDir;

        return targetPoint;
    }

}
