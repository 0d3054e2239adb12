using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GeoTests
    {
        [Fact]
        public void GeoGridFindsTheCellOfACoordinate()
        {
            GeoGrid grid = new GeoGrid { size = new Vector2(360, 180), range = new Vector4(-180, 180, 90, -90) };

            Vector2 cell = grid.CellCoordsAtWorldCoordinates(new Vector2d(10.5, 20.5));

            Assert.Equal(new Vector2(191, 69), cell);
            Assert.Equal(69L * 360 + 191, grid.CellIdAtWorldCoordinates(new Vector2d(10.5, 20.5)));
        }
    }
}
