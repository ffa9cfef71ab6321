/*
 * Checks that a camera 10 units above the origin, looking straight down, maps screen points onto
 * the y=0 ground, and that tile and world coordinates convert both ways.
 */
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class CoordinateConverterTests
{
    static Camera TopDown(bool orthographic)
    {
        Camera cam = new GameObject("camera").AddComponent<Camera>();
        cam.isOrthoGraphic = orthographic;
        cam.transform.position = new Vector3(0, 10, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        return cam;
    }

    [Fact]
    public void ScreenMapsOntoGroundTiles()
    {
        Camera cam = TopDown(true);
        // Orthographic size 5 on a 1280x720 screen sees 17.8 by 10 units of ground.
        Assert.Equal(Vector2.zero, CoordinateConverter.ScreenCenterTile(cam));
        Rect view = CoordinateConverter.ViewBounds(cam);
        // In tiles of 0.15 units, as the TileToWorld check shows, the 8.9 by 5 unit half-extents
        // give 59.3 and 33.3, truncated to 59 and 33.
        Assert.Equal(new Vector2(-59, -33), new Vector2(view.xMin, view.yMin));
        Assert.Equal(new Vector2(59, 33), new Vector2(view.xMax, view.yMax));

        // Under perspective the ray from the screen's top edge meets the ground 10*tan(30) ahead.
        Vector3 top = CoordinateConverter.ScreenToGround(TopDown(false), new Vector2(Screen.width / 2, Screen.height));
        // The 30° is half of Unity's default 60° vertical field of view.
        Assert.Equal(5.7735f, top.z, 3);
        Assert.Equal(0f, top.y, 4);
    }

    [Fact]
    public void TileIndexTruncatesTowardZero()
    {
        // 0.32/0.15 ≈ 2.13 gives 2, and -0.1/0.15 ≈ -0.67 gives 0 rather than -1.
        Assert.Equal(new Vector2(2, 0), CoordinateConverter.WorldToTile(new Vector3(0.32f, 0, -0.1f)));
        Assert.True(new Vector3(0.3f, 0, 0.45f) == CoordinateConverter.TileToWorld(new Vector2(2, 3)));
    }
}
