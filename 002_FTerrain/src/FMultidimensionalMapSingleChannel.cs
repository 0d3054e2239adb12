using UnityEngine;

/// <summary>
/// One layer of a FMultidimensionalMap: a square image lying at one height, of which one channel
/// is read into bytes (0..255). Cells are indexed (x, y) from the image's bottom-left pixel.
/// </summary>
[System.Serializable]
public class FMultidimensionalMapSingleChannel
{
	public Texture2D image;
	public float height;
	public FMapChannel wantedChannel;
	/// <summary>
	/// Side of the processed data in cells (the image width).
	/// </summary>
	public int dataSide;

	private byte[] data;

	/// <summary>
	/// Reads the wanted channel of the image; Black and White read the grey level (White the
	/// level itself, Black its inverse).
	/// </summary>
	public void ProcessImage()
	{
		if (image == null)
		{
			Debug.LogError("FMultidimensionalMapSingleChannel: no image to process at height " + height);
			data = null;
			dataSide = 0;
			return;
		}

		dataSide = image.width;
		Color32[] pixels = image.GetPixels32();
		data = new byte[dataSide * dataSide];
		int rows = Mathf.Min(dataSide, image.height);
		for (int y = 0; y < rows; y++)
		{
			for (int x = 0; x < dataSide; x++)
			{
				Color32 c = pixels[y * image.width + x];
				byte v;
				switch (wantedChannel)
				{
					case FMapChannel.Red: v = c.r; break;
					case FMapChannel.Green: v = c.g; break;
					case FMapChannel.Blue: v = c.b; break;
					case FMapChannel.Alpha: v = c.a; break;
					case FMapChannel.Black: v = (byte)(255 - (c.r + c.g + c.b) / 3); break;
					default: v = (byte)((c.r + c.g + c.b) / 3); break;
				}
				data[y * dataSide + x] = v;
			}
		}
	}

	public void ClearImage()
	{
		data = null;
	}

	/// <summary>
	/// Coordinates outside the map are clamped to its edge; without processed data it reads 0.
	/// </summary>
	public int GetData(int x, int y)
	{
		if (data == null || dataSide <= 0)
			return 0;

		x = Mathf.Clamp(x, 0, dataSide - 1);
		y = Mathf.Clamp(y, 0, dataSide - 1);
		return data[y * dataSide + x];
	}
}
