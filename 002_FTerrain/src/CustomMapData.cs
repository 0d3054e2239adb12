/*
 * Holds a Texture2D with its intended size, format and save location, and edits it in place with
 * brush textures. Most paint methods take a brush-sized rectangle centred on a coordinate and clip
 * it to the texture bounds. They read the matching image and brush pixels, blend each pixel by an
 * edit mode, write the block back with SetPixels and call Apply. GetPaintAreas does the clipping
 * for the colour EditMap overloads and for EditHeightMap32, and returns an FImageAreaOps.
 * EditHeightMap32 uses FFloatColor to treat four 8-bit channels as the bytes of one float. The
 * texture must exist before the edit and save methods run.
 */
using System;
using System.Text;
using UnityEngine;  
using System.Runtime.InteropServices;
using System.IO;
 

	public class FEditableImage 
	{   
	    public string name;  
		/// <summary>
		/// Requested pixel size. NewBlankTexture truncates each component to int, and Initialize
		/// copies it from the texture. Setup changes only this field, so the texture keeps its old
		/// size until NewBlankTexture runs again.
		/// </summary>
		public Vector2 size;
		public Texture2D texture;
		/// <summary>
		/// Format passed to NewBlankTexture. The size constructor sets RGBA32, and Initialize
		/// copies the given texture's format.
		/// </summary>
		public TextureFormat wantedFormat;
		/// <summary>
		/// Folder under Application.dataPath that only NewBlankTexture uses. SaveTexture() writes
		/// to a fixed CustomMaps folder instead.
		/// </summary>
		public string savePath;
	
		public FEditableImage()
		{
		}
		
	    /// <summary>
	    /// Bit flags for the channelMask argument of the first EditMap overload. Combine them with
	    /// |, so kChannelRGB is 7 and kChannelRGBA is 15.
	    /// </summary>
	    public static int kChannelNone  = 0;
	    public static int kChannelRed   = 1; 
	    public static int kChannelGreen = 2; 
	    public static int kChannelBlue  = 4;
		public static int kChannelAlpha =  8;
		public static int kChannelRGB = kChannelRed | kChannelGreen | kChannelBlue;     
		public static int kChannelRGBA = kChannelRed | kChannelGreen | kChannelBlue | kChannelAlpha;      
	    
		/// <summary>
		/// Name is set to empty before NewBlankTexture, so the blank texture is created but not
		/// written to disk.
		/// </summary>
		public FEditableImage( Vector2 tmp_size )
		{
			size = tmp_size;    
			wantedFormat = TextureFormat.RGBA32; 
			name = string.Empty;
			NewBlankTexture();
		}
	
		public FEditableImage( Texture2D txt )
		{
		 	Initialize( txt );
		}
		
		/// <summary>
		/// Adopts the given texture object rather than copying it, so later edits change that
		/// texture. Size, format and name are read from it.
		/// </summary>
		public void Initialize( Texture2D txt )
		{  
			texture = txt;    
			wantedFormat = texture.format;  
			size = new Vector2( txt.width, txt.height); 
			name = txt.name;
		}
	
		public void Setup( Vector2 tmp_size  )
		{
			size = tmp_size;     
		} 
	
		public void NewBlankTexture()
		{ 
		    // Creates the texture without mipmaps and, when name is set, at once writes it as a PNG
		    // named after name under dataPath + savePath. That path is built by plain string joining, so savePath
		    // needs a leading separator.
		    texture = new Texture2D( (int)size.x, (int)size.y, wantedFormat, false ); 
		    texture.Apply();
		    
		    byte[] bytes = texture.EncodeToPNG( );

            if ( !string.IsNullOrEmpty( name ) )
                File.WriteAllBytes( UnityEngine.Application.dataPath  + savePath + "/" + name + ".png", bytes ); 
   
		} 
	    
	    /// <summary>
	    /// Writes to a fixed CustomMaps folder under the data path, with name as the file name;
	    /// this method does not create the folder. Apply runs first so pending SetPixels edits are
	    /// uploaded too.
	    /// </summary>
	    public void SaveTexture()
		{ 
		    Debug.Log("Saving Texture " );  
			texture.Apply();   
		    
		    byte[] bytes = texture.EncodeToPNG( );

		    File.WriteAllBytes( UnityEngine.Application.dataPath  + "/CustomMaps/" + name + ".png", bytes );  
		} 
		
		/// <summary>
		/// Writes the PNG to exactly the path given, with no folder or extension added.
		/// </summary>
		public void SaveTexture(string where)
		{ 
		    Debug.Log("Saving Texture " + where );  
			texture.Apply();     
			
		    byte[] bytes = texture.EncodeToPNG( );                        
		    File.WriteAllBytes( where, bytes );
		}
		
		/// <summary>
		/// Blends a brush centred on a pixel coordinate into the channels chosen by channelMask;
		/// unselected channels stay as they are. Each selected channel moves toward a target by at
		/// most the brush alpha times strength. For example, brush alpha 0.5 and strength 0.2
		/// change a channel by at most 0.1 per call.
		/// </summary>
		public void EditMap( Texture2D brush, Vector2 coordinates, TextureEditMode mode, float strength, int channelMask, Color brushColor )
		{
			// Integer division centres the brush: a 16-pixel brush at x 100 covers columns 92 to
			// 107.
			Rect area = new Rect( coordinates.x - brush.width/2, coordinates.y - brush.height/2, brush.width, brush.height );  
			Rect brushArea = new Rect( 0,0, brush.width, brush.height); 
			
			// Clipping shrinks the image rectangle and the brush rectangle together, so both keep
			// the same size and the pixel arrays line up.
			if ( area.x + area.width > texture.width )
			{   
				area.width = texture.width - area.x;
				brushArea.width = area.width;
			}
			
			else if ( area.x < 0 )
			{
				// On the left the brush start moves right by the overlap. For example, a 16-wide
				// brush at x 3 gives area.x -5, so brushArea starts at 5 and both widths become
				// 11.
				brushArea.width += area.x;
				brushArea.x -= area.x;
				area.width += area.x;
				area.x = 0;
			}

			if ( area.y + area.height > texture.height )
			{   
				area.height = texture.height - area.y;
				brushArea.height = area.height;
			}
			
			else if ( area.y < 0 )
			{
				brushArea.height += area.y;
				brushArea.y -= area.y;
				area.height += area.y;
				area.y = 0;
			}
			
			Color[] pixels = texture.GetPixels( (int)area.x, (int)area.y, (int)area.width, (int)area.height );       
			Color[] brushPixels = brush.GetPixels( (int)brushArea.x, (int)brushArea.y, (int)brushArea.width, (int)brushArea.height ); 
			
			// A size mismatch means the clipped rectangles disagree. The edit is abandoned with an
			// error log, and the texture is left unchanged.
			if ( pixels.Length != brushPixels.Length )
			{
				Debug.LogError( "  brushArea =  " + brushArea + "  area = " + area );
				return;
			}
	
			for ( int i = 0; i < pixels.Length; i ++  )
			{
				Color color = pixels[i];
				// Only brushCol.a is used below: the brush alpha scaled by strength is the step
				// size, and the brush's colour channels play no part.
				Color brushCol = brushPixels[i] * strength;
				switch ( mode )
				{
					// MoveTowards never overshoots its target. For example, Multiply with r 0.8,
					// brushColor.r 0.5 and step 0.1 targets 0.4 and gives 0.7, and Add with r 0.5
					// and brushColor.r 0.3 gives 0.6.
					case TextureEditMode.SetPixels:
						if ( ( channelMask & kChannelRed ) == kChannelRed )   color.r = Mathf.MoveTowards( color.r, brushColor.r, brushCol.a );
						if ( ( channelMask & kChannelGreen ) == kChannelGreen ) color.g = Mathf.MoveTowards( color.g, brushColor.g, brushCol.a );
						if ( ( channelMask & kChannelBlue ) == kChannelBlue )  color.b = Mathf.MoveTowards( color.b, brushColor.b, brushCol.a );
						if ( ( channelMask & kChannelAlpha ) == kChannelAlpha )  color.a = Mathf.MoveTowards( color.a, brushColor.a, brushCol.a );
						break;
					case TextureEditMode.Multiply:
						if ( ( channelMask & kChannelRed ) == kChannelRed )   color.r = Mathf.MoveTowards( color.r, color.r * brushColor.r, brushCol.a );
						if ( ( channelMask & kChannelGreen ) == kChannelGreen ) color.g = Mathf.MoveTowards( color.g, color.g * brushColor.g, brushCol.a );
						if ( ( channelMask & kChannelBlue ) == kChannelBlue )  color.b = Mathf.MoveTowards( color.b, color.b * brushColor.b, brushCol.a );
						if ( ( channelMask & kChannelAlpha ) == kChannelAlpha )  color.a = Mathf.MoveTowards( color.a, color.a * brushColor.a, brushCol.a );
						break;
					case TextureEditMode.Add:
						if ( ( channelMask & kChannelRed ) == kChannelRed )  color.r = Mathf.MoveTowards( color.r, color.r + brushColor.r, brushCol.a );
						if ( ( channelMask & kChannelGreen ) == kChannelGreen ) color.g = Mathf.MoveTowards( color.g, color.g + brushColor.g, brushCol.a );
						if ( ( channelMask & kChannelBlue ) == kChannelBlue )  color.b = Mathf.MoveTowards( color.b, color.b + brushColor.b, brushCol.a );
						if ( ( channelMask & kChannelAlpha ) == kChannelAlpha )  color.a = Mathf.MoveTowards( color.a, color.a + brushColor.a, brushCol.a );
						break;
					case TextureEditMode.Subtract:
						if ( ( channelMask & kChannelRed ) == kChannelRed )  color.r = Mathf.MoveTowards( color.r, color.r - brushColor.r, brushCol.a );
						if ( ( channelMask & kChannelGreen ) == kChannelGreen )  color.g = Mathf.MoveTowards( color.g, color.g - brushColor.g, brushCol.a );
						if ( ( channelMask & kChannelBlue ) == kChannelBlue )  color.b = Mathf.MoveTowards( color.b, color.b - brushColor.b, brushCol.a );
						if ( ( channelMask & kChannelAlpha ) == kChannelAlpha )  color.a = Mathf.MoveTowards( color.a, color.a - brushColor.a, brushCol.a );
						break;
						default:
					
						break;
				}
				
				pixels[i] = color;
			}
			
			// Writes back only the clipped rectangle, then uploads the change with Apply.
			texture.SetPixels( (int)area.x, (int)area.y, (int)area.width, (int)area.height, pixels );
			texture.Apply();
		}                                      
		
		/// <summary>
		/// Identical to SetColor.
		/// </summary>
		public void Fill( Color cl )
	    {
	    	SetColor( cl );
	    }
	    
		public void SetColor( Color cl )
	    {
	    	// Reads the whole texture only to get an array of the right length; every entry is
	    	// then overwritten.
	    	Color[] tmp = texture.GetPixels(0,0, texture.width, texture.height);
	    	
	    	for (int i = 0; i < tmp.Length; i++)
			{
				tmp[i] = cl;
			}
			
			texture.SetPixels( 0, 0, texture.width, texture.height, tmp );
			texture.Apply();
	    }
	          
	    /// <summary>
	    /// Computes the clipped image rectangle and the matching brush rectangle for a brush
	    /// centred on coordinates. It returns both pixel blocks and the image rectangle. With no
	    /// texture it returns a default FImageAreaOps, with valid false and null arrays.
	    /// </summary>
	    public FImageAreaOps GetPaintAreas( Vector2 coordinates, Texture2D brush )
	    {
	 		if ( !texture )
	 			return new FImageAreaOps();
	 	
			// Truncates toward zero: 3.9 becomes 3 and -2.7 becomes -2.
			if ( coordinates.x >= 0 )
			{
				coordinates.x = Mathf.FloorToInt( coordinates.x );
			}
			else
			{
				coordinates.x = Mathf.CeilToInt( coordinates.x );
			}	
			if ( coordinates.y >= 0 )
			{
				coordinates.y = Mathf.FloorToInt( coordinates.y );
			}
			else
			{
				coordinates.y = Mathf.CeilToInt( coordinates.y );
			}	
			
			Rect area;
			Rect brushArea;
			
			// The else branch handles a centre outside the texture whose brush may still overlap
			// an edge.
			if ( ( coordinates.x >= 0 && coordinates.x < texture.width ) &&
			    				( coordinates.y >= 0 && coordinates.y < texture.height ) )
			    				 
			{ 
				area = new Rect( coordinates.x - brush.width/2, coordinates.y - brush.height/2, brush.width, brush.height );  
				brushArea = new Rect( 0,0, brush.width, brush.height);    
				
				if ( area.x + area.width > texture.width )
				{   
					// Right and top clipping here match EditMap's clipping.
					area.width = texture.width - area.x;
					brushArea.width = area.width;
				}
				
				else if ( area.x < 0 )
				{
					brushArea.width += area.x;
					brushArea.x += area.x * -1;
					area.width += area.x;
					area.x = 0;
				}

				if ( area.y + area.height > texture.height )
				{   
					area.height = texture.height - area.y;
					brushArea.height = area.height;
				}
				
				else if ( area.y < 0 )   
				{
					brushArea.y -= area.y;
					
					brushArea.height += area.y;
					area.height += area.y;
					area.y = 0;
				}   
			}
			
			else  // Coordinates are outside the texture
			{ 
				area = new Rect( coordinates.x - brush.width/2, coordinates.y - brush.height/2, brush.width, brush.height );  
				brushArea = new Rect( 0,0, brush.width, brush.height); 
				
				// Outside From the borders
				 
				if ( area.x >=  0 && area.x + brush.width < texture.width ) 
				{
				
				}
				else if ( area.x + brush.width >= texture.width )
				{
					// Right or top overflow: the remaining width up to the texture edge,
					// texture.width minus area.x, is used for both rectangles.
					brushArea.width = - ( area.x - texture.width );
					area.width = brushArea.width; 
				}
				else if ( area.x < 0 )
				{   
					if ( coordinates.x >= 0 )
					{
						brushArea.width += area.x;
						brushArea.x += area.x * -1;
						area.width += area.x;
						area.x = 0;
					}
					else
					{
						// For a negative centre, the visible width is half the brush plus the
						// negative coordinate, taken from the right end of the brush. For example,
						// a 16-wide brush at x -3 gives width 5 and brush start 11, so brush
						// columns 11 to 15 land on image columns 0 to 4.
						area.width = brush.width/2 + coordinates.x; 
						area.x = 0;
						brushArea.width = area.width;
						brushArea.x = brush.width - area.width;

						area.x = 0;
					}


				}  
				
				if ( area.y >=  0 && area.y + brush.height < texture.height )
				{
				
				}
				
				else if ( area.y + brush.height >= texture.height )
				{
					// Same rule as the x case, applied to rows.
					brushArea.height = - ( area.y - texture.height );
					area.height = brushArea.height;
				}
				else if ( coordinates.y >= 0 ) 
				{
				    brushArea.y += area.y * -1; 
				    
					brushArea.height += area.y;
					area.height += area.y;
				    
    				area.y = 0;
				}
				
				else 
				{
					// Same negative-centre rule as for x, applied to rows.
					area.height = brush.height/2 + coordinates.y; 
					area.y = 0;
					brushArea.height = area.height;
					brushArea.y = brush.height - area.height; 
				}
			}
			
	
				
			// GetPixels returns new arrays, so callers can change imagePixels and write them back
			// with SetPixels over imageArea.
			FImageAreaOps wraper =  new FImageAreaOps( texture.GetPixels( (int)area.x, (int)area.y, (int)area.width, (int)area.height       ),  
			                          				   brush.GetPixels(   (int)brushArea.x, (int)brushArea.y, (int)brushArea.width, (int)brushArea.height   ), 
			                          				   area ); 
			
			return wraper;

	    }

		/// <summary>
		/// Delegates to the overload below with max set to 1.
		/// </summary>
		public void EditMap( Texture2D brush, Vector2 coordinates, TextureEditMode mode, float strength, Color cl )
		{
			EditMap( brush, coordinates, mode, strength, cl, 1f );
		}
		
		/// <summary>
		/// Each brush pixel is multiplied by cl and normalised as a four-component vector, then
		/// applied with weight brush alpha times strength. For example, a white brush pixel and cl
		/// (1,0,0,1) give usedCl of about (0.71,0,0,0.71).
		/// </summary>
		public void EditMap( Texture2D brush, Vector2 coordinates, TextureEditMode mode, float strength, Color cl, float max )
		{
			FImageAreaOps wraper =  GetPaintAreas( coordinates, brush );

			// An invalid result means there was no texture, so nothing is painted.
			if (wraper.valid == false ) return;
								
			    Color[] pixels = wraper.imagePixels;     
				Color[] brushPixels = wraper.brushPixels;
				Rect area = wraper.imageArea;
		
			if ( pixels.Length != brushPixels.Length )
			{
				Debug.Log("CustomMpa   EditMap()    ERROR  pixels.length != brushPixels.length  !!!" );
				return;
			}

			for ( int i = 0; i < pixels.Length; i ++  )
			{
				Vector4 tmp = brushPixels[i] * cl;
				Color usedCl = tmp.normalized;  
 
				switch ( mode )             
				{
				case TextureEditMode.SetPixels:            
			           
						// Color.Lerp clamps its weight to 0..1, so a strength above 1 fully
						// replaces the pixel where the brush alpha is high.
						pixels[i] = Color.Lerp(  pixels[i], usedCl, brushPixels[i].a * strength );           
						break;
					case TextureEditMode.Multiply:
						Color cl2 = Color.Lerp( pixels[i], pixels[i] * usedCl, brushPixels[i].a * strength );
						pixels[i] = cl2;
						break;
					case TextureEditMode.Add:
							cl2 = pixels[i];
							// Add and Subtract use no Lerp, so channels here can go past 0 or 1
							// before SetPixels.
							cl2 += usedCl * ( brushPixels[i].a * strength);
							pixels[i] = cl2; 
						break;
					case TextureEditMode.Subtract:
							cl2 = pixels[i];
							cl2 -= usedCl * (brushPixels[i].a * strength);
							pixels[i] = cl2;
						break;
					default:
					
						break;
				}
			}
			
			texture.SetPixels((int)area.x, (int)area.y, (int)area.width, (int)area.height, pixels );
			texture.Apply();
		}       	     
		
		/// <summary>
		/// Treats each pixel's four 8-bit channels as the bytes of one 32-bit float. It adds hVl
		/// times the brush alpha, then stores the new float's bytes back as the colour.
		/// </summary>
		public void EditHeightMap32( Texture2D brush, Vector2 coordinates, float strength, float hVl )
		{ 
			FImageAreaOps wraper = GetPaintAreas( coordinates, brush );	
			
			if ( wraper.imagePixels.Length != wraper.brushPixels.Length )
			{
				Debug.Log("CustomMap   EditHeightMap32()    ERROR  pixels.length != brushPixels.length  !!!" );
				return;
			}    
			
			float tmpFl;
			FFloatColor tmpFlCl;
	
			for ( int i = 0; i < wraper.imagePixels.Length; i ++  )
			{  
			       tmpFlCl = new FFloatColor(); 
				// The cast to Color32 turns each channel back into a byte, giving the four bytes
				// of the stored float.
				tmpFlCl.Set(  (Color32)wraper.imagePixels[i]  );
				
				tmpFl = tmpFlCl.GetFloat();
				
				// For example, a stored float of 1.0 with hVl 0.5 and brush alpha 0.4 becomes 1.2.
				tmpFl += hVl * wraper.brushPixels[i].a;  
				
				tmpFlCl.Set( tmpFl );  
			  
			
				// The Color32 converts to Color implicitly before being stored for SetPixels.
				wraper.imagePixels[i] = tmpFlCl.GetColor();  
			}  
			texture.SetPixels((int)wraper.imageArea.x, (int)wraper.imageArea.y, (int)wraper.imageArea.width, (int)wraper.imageArea.height, wraper.imagePixels);
			texture.Apply();
		}  
		                                


		/// <summary>
		/// Paints from UV rectangles. The image rectangle is converted to pixels by multiplying
		/// with the texture size. The brush start is scaled by the brush size minus one, and the
		/// same pixel width and height are read from the brush, so the brush is sampled one-to-one
		/// rather than stretched. For example, on a 512-wide texture a UV x of 0.25 and width 0.1
		/// give x 128 and width 51.
		/// </summary>
		public void Paint( Texture2D brush, Rect paintRectInUvs, Rect brushRectInUvs, Color paintColor, float brushStrength, TextureEditMode textureEditMode )
		{
			int textureWidth = texture.width;
			int textureHeight = texture.height;

			// finding position in image pixels
			int x = Mathf.RoundToInt( paintRectInUvs.xMin * textureWidth );
			int y = Mathf.RoundToInt( paintRectInUvs.yMin * textureHeight );

			// finding size of rect in image pixels
			int width = Mathf.RoundToInt( paintRectInUvs.width * textureWidth );
			int heigth = Mathf.RoundToInt( paintRectInUvs.height * textureHeight );

			// finding position and size of rect in brush pixels
			Color[] brushPixels = brush.GetPixels( 
				Mathf.RoundToInt( brushRectInUvs.xMin * ( brush.width - 1 ) ), 
				Mathf.RoundToInt( brushRectInUvs.yMin * ( brush.height - 1 ) ), 
				width, heigth );

			// getting texture pixels in this rect
			Color[] texturePixels = texture.GetPixels( x, y, width, heigth );
			
			// Brush and image blocks have the same dimensions, so index i refers to the same
			// position in both.
			for ( int i = 0; i < texturePixels.Length; i++ )
			{
				Vector4 tmp = brushPixels[i] * paintColor;
				Color usedCl = tmp.normalized;

				float usedStrength = brushPixels[i].a * brushStrength;

				switch ( textureEditMode )
				{
					case TextureEditMode.SetPixels:
						texturePixels[i] = Color.Lerp( texturePixels[i], usedCl, usedStrength );
						break;
					
					case TextureEditMode.Multiply:
						texturePixels[i] = Color.Lerp( texturePixels[i], texturePixels[i] * usedCl, usedStrength );
						break;
					
					case TextureEditMode.Add:
						texturePixels[i] += usedCl * usedStrength;
						break;
					
					case TextureEditMode.Subtract:
						texturePixels[i] -= usedCl * usedStrength;
						break;
						
					// Divide is not handled; it logs an error and leaves the pixel unchanged.
					case TextureEditMode.Divide:
						Debug.LogError( "Unsupported texture edit mode" );
						break;

					default:
						Debug.LogError( "Unsupported texture edit mode" );
						break;
				}
			}

			texture.SetPixels( x, y, width, heigth, texturePixels );
			texture.Apply();
		}
		
		
		/// <summary>
		/// Changes only alpha under a brush centred at UV coordinates; the colour channels are
		/// written back as they were read.
		/// </summary>
		public void EditMapAlphaOnly( Texture2D brush, Vector2 coordinates, TextureEditModeAlpha mode, float alpha )
		{ 
			Debug.Log("CustomImage EditMap    coordinates : " + coordinates );
			
			coordinates.x = coordinates.x * texture.width;
			coordinates.y = coordinates.y * texture.height;
			
			Debug.Log("  adjusted coordinates = " + coordinates );
			
			// The brush is centred on the coordinates, as in the other methods.
			// Coordinates come in as 0..1 and are scaled to pixels above.
			Rect area = new Rect( coordinates.x - brush.width/2, coordinates.y - brush.height/2, brush.width, brush.height );  
			Rect brushArea = new Rect( 0,0, brush.width, brush.height); 
			
			if ( area.x + area.width > texture.width )
			{   
				area.width = texture.width - area.x;
				brushArea.width = area.width;
			}
			
			else if ( area.x < 0 )
			{
				brushArea.width += area.x;
				brushArea.x +=  area.x * -1;
				area.width += area.x;
				area.x = 0;
			}

			if ( area.y + area.height > texture.height )
			{   
				area.height = texture.height - area.y;
				brushArea.height = area.height;
			}
			
			else if ( area.y < 0 )
			{
				brushArea.height += area.y;
				brushArea.y += area.y * -1;
				area.height += area.y;
				area.y = 0;
			}

			Debug.Log( "  brushArea =  " + brushArea + "  area = " + area );
			
			Color[] pixels = texture.GetPixels( (int)area.x, (int)area.y, (int)area.width, (int)area.height );       
			// Brush pixels are read from the clipped part of the brush, so the pattern stays aligned.
			Color[] brushPixels = brush.GetPixels( (int)brushArea.x, (int)brushArea.y, (int)brushArea.width, (int)brushArea.height ); 
			
			if ( pixels.Length != brushPixels.Length )
			{
				Debug.Log("CustomMpa   EditMap()    ERROR  pixels.length != brushPixels.length  !!!" );
				return;
			}

			for ( int i = 0; i < pixels.Length; i ++  )
			{
				switch ( mode )
				{
					case TextureEditModeAlpha.SetPixels:
						// This mode ignores the current alpha and uses the inverted brush alpha.
						// For example, brush alpha 0.25 and alpha 0.8 give 0.6.
						pixels[i].a = (1 - brushPixels[i].a )  * alpha ;
				        break;
					case TextureEditModeAlpha.Add:
								 
						 // Add and Subtract clamp the result to 0..1.
						 pixels[i].a += brushPixels[i].a * alpha;
						  
						 if ( pixels[i].a > 1 )
						 	pixels[i].a = 1;
						 	
						 else if ( pixels[i].a < 0 )
						 	pixels[i].a = 0;
						 	
						break;
					case TextureEditModeAlpha.Subtract:
						pixels[i].a -= brushPixels[i].a * alpha;

						if ( pixels[i].a > 1 )
						 	pixels[i].a = 1;
						 	
						 else if ( pixels[i].a < 0 )
						 	pixels[i].a = 0;
						break;
				}
			}
			
			texture.SetPixels((int)area.x, (int)area.y, (int)area.width, (int)area.height, pixels ); 
			texture.Apply();
		}     
		
		public void ApplyMap()
		{
			
		}
		
		public void LimitedApply( Vector2 corners, Vector2 size, Color[] cl )
		{
			
		}
	}
	   
    /// <summary>
    /// Result of GetPaintAreas. Only the constructor sets valid, so a default value has valid false
    /// and null arrays. imageArea tells where to write imagePixels back.
    /// </summary>
    public struct FImageAreaOps
    {
    	public FImageAreaOps( Color[] c, Color[] b, Rect iA )
    	{
    		imageArea = iA;  
    		imagePixels = c;
    		brushPixels = b;
    		valid = true;
    	}
    	
    	public bool valid;
    	public Rect imageArea;
    	public Color[] imagePixels;
    	public Color[] brushPixels;
    }
    
    /// <summary>
    /// Converts between a float and four bytes through BitConverter, which uses the machine's byte
    /// order. Whichever Set ran last defines both the bytes and the float. GetColor needs a prior
    /// Set, because byteA starts null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct FFloatColor 
	{
		private byte[] byteA;
		private float result;
		
		public void Set( float vl )
		{
			result = vl;	 
			byteA = BitConverter.GetBytes( result );
		}  
		  
		public void Set( Color32 cl )
		{
			byteA = new byte[ 4 ];	
			
			byteA[0] = cl.r;
			byteA[1] = cl.g;
			byteA[2] = cl.b;
			byteA[3] = cl.a;    
			  
			result = BitConverter.ToSingle( byteA, 0 );
		}
		
		public Color32 GetColor()
		{	
			return new Color32( byteA[0], byteA[1], byteA[2], byteA[3] );
		}
		
		public float GetFloat()
		{
			return result;
		}
	}
