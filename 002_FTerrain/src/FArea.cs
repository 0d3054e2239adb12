/*
 * Value type holding a rectangle as a bottom-left corner plus a size.
 */
using UnityEngine;

public struct FArea {

    public Vector2  bottomLeftCorner;
    public Vector2  size;


    public FArea( Vector2 _bottomLeftCorner, Vector2 _size ) {
        bottomLeftCorner    = _bottomLeftCorner;
        size                = _size;
    }

}
