/*
 * Two Texture2D pixel helpers: one downscales a square texture by an integer factor, and the other
 * copies an edge so that two neighbouring textures share identical border pixels. Each builds a
 * pixel array, then sets it and calls Apply.
 */
using UnityEngine;

public static class ImageOperations
{
    /// <summary>
    /// Keeps one pixel from each scale-by-scale block, the one at the block's lowest x and y: 512
    /// to 128 gives scale 4 and reads x and y at 0, 4, 8 and so on. A size that does not divide the
    /// width, including any larger size, returns null.
    /// </summary>
    public static Texture2D ResizeSquareImageAndReturnNew( Texture2D txt, int newSize )
    {
        var scale = txt.width / newSize;

        if( txt.width % newSize != 0 )
        {
            Debug.Log("ResizeImageAndReturnNew    ERROR !!!!! wrong new size...");
            return null;
        }
        
        var newTexture      = new Texture2D( newSize, newSize, TextureFormat.ARGB32, false );
        var newPixelMap     = new Color[newSize*newSize];

        for(int i = 0; i < txt.width; i += scale)
        {
            for(int j = 0; j < txt.height; j += scale)
            {
                // Writes to row i/scale, column j/scale in SetPixels' row-major order, reading
                // GetPixel with x = j and y = i.
                newPixelMap[ i/scale*newSize + j/scale ]    = txt.GetPixel( j, i );
            }
        }

        newTexture.SetPixels( newPixelMap );
        newTexture.Apply();

        return newTexture;
    }

    // this function makes img2 look the same as img1 along side: img1.side == img2.side
    public static void BlendMaps( Texture2D img1, Texture2D img2, CustomSide side )
    {
        if( !img1 || !img2 )
        {
            Debug.Log("BlendMaps  ERROR !img1 || !img2");
            return;
        }

        var img1Pixels      = img1.GetPixels32();
        var img2Pixels      = img2.GetPixels32();

        var res1            = 0;
        var res2            = 0;

        if( side == CustomSide.Right || side == CustomSide.Left )
        {
            res1 = img1.height;
            res2 = img2.height;
        }
        else if( side == CustomSide.Top || side == CustomSide.Bottom )
        {
            res1 = img1.width;
            res2 = img2.width;
        }

        if( res1 != res2 )
        {
            Debug.Log("BlendMaps  ERROR wRes1(" +res1+ ") != wRes2(" +res2+ ")");
            return;
        }

        // Unity's pixel arrays start at the bottom row, so Top copies img1's top row into img2's
        // bottom row and Bottom does the reverse; Right copies img1's right column into img2's
        // left column, and Left does the reverse.
        for( int i = 0; i < res1; i++)
        {
            switch (side)
            {
                case CustomSide.Right:      img2Pixels[ i*img1.width ]  = img1Pixels[ i*img1.width + img1.width-1 ];
                                            break;
                case CustomSide.Left:       img2Pixels[ i*img1.width + img1.width-1 ]  = img1Pixels[ i*img1.width ];
                                            break;
                case CustomSide.Top:        img2Pixels[ i ]  = img1Pixels[ i + img1.width*(img1.height-1) ];
                                            break;
                case CustomSide.Bottom:     img2Pixels[ i + img1.width*(img1.height-1) ]  = img1Pixels[ i ];
                                            break;
                default    :                break;
            }
        }

        img2.SetPixels32(img2Pixels);
        img2.Apply();
    }
}
