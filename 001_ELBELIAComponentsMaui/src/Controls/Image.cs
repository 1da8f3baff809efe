/*
 * Loads embedded image resources as SkiaSharp bitmaps through a shared, reference-counted cache
 * and draws them in a control that can tint them and pulse its opacity. ImageFactory stores each
 * decoded bitmap under both its resource id and the bitmap instance, so Load can hand out shared
 * bitmaps and Release, given only the bitmap, can find and count down the entry. HMImage takes a
 * bitmap from Load whenever Source changes and gives the old one back through Release. It paints
 * the bitmap on an SKCanvasView that is attached only while the control is loaded. Effect and
 * IsVisible changes both go through OnEffectChanged, which resets opacity and restarts the
 * breathing animation.
 */
using SkiaSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using ELBELIA.Components.Maui.Interfaces;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using ELBELIA.Debug;
using IElement = ELBELIA.Components.Maui.Interfaces.IElement;

namespace ELBELIA.Components.Maui.Controls
{
	public static class ImageFactory
	{
		/// <summary>
		/// One cache entry. RefCount counts outstanding Load results and starts at 1 for the load
		/// that decoded the bitmap. Key lets Release remove the name entry when it only has the
		/// bitmap.
		/// </summary>
		public class ImageInfo
		{
			public int				RefCount;
			public string			Key;
			public SKBitmap			Bitmap;

			public ImageInfo( string key, SKBitmap bitmap )
			{
				RefCount		= 1;
				Key				= key;
				Bitmap			= bitmap; 
			}
		}

		/// <summary>
		/// Both maps point at the same ImageInfo and are added to and removed from together: the
		/// name map serves Load and the bitmap map serves Release.
		/// </summary>
		private static readonly Dictionary<string, ImageInfo>			s_NameCache = new Dictionary<string, ImageInfo>();
		private readonly static Dictionary<SKBitmap, ImageInfo>			s_BitmapCache = new Dictionary<SKBitmap, ImageInfo>();

		/// <summary>
		/// Returns an already completed task. A cache hit adds one to the count and returns the
		/// same bitmap instance. A miss decodes the resource and stores it with count 1. When there
		/// is no stream or decoding fails, it returns null and caches nothing.
		/// </summary>
		public static Task<SKBitmap> Load( string resourceID )
		{
			string		key = resourceID ?? "";
			
			ImageInfo	pImageInfo;

			if( s_NameCache.TryGetValue( key, out pImageInfo ) )
			{
				pImageInfo.RefCount++;
				s_NameCache[key] = pImageInfo;

				return Task.FromResult<SKBitmap>( pImageInfo.Bitmap );
			}
			else
			{
				using var pStream = MainAssembly.GetResourceFileStream( resourceID );
				SKBitmap bitmap = pStream != null ? SKBitmap.Decode( pStream ) : null;
				if( bitmap == null )
					return Task.FromResult<SKBitmap>( null );
				pImageInfo = new ImageInfo( key, bitmap );

				s_NameCache		.Add( key, pImageInfo );
				s_BitmapCache	.Add( bitmap, pImageInfo );

				return Task.FromResult<SKBitmap>( bitmap );
			}
		}

		/// <summary>
		/// Undoes one Load. Example: two controls load the same id, so the count is 2. The first
		/// Release drops it to 1; the second removes both entries and disposes the bitmap, so no
		/// holder may draw it afterwards. Bitmaps not in the cache are ignored.
		/// </summary>
		public static void Release( SKBitmap bitmap )
		{
			if( bitmap == null )
				return;

			ImageInfo	pImageInfo;

			if( s_BitmapCache.TryGetValue( bitmap, out pImageInfo ) &&
				pImageInfo != null )
			{
				if( pImageInfo.RefCount == 1 )
				{
					s_NameCache		.Remove( pImageInfo.Key );
					s_BitmapCache	.Remove( bitmap );
					bitmap			.Dispose();
				}
				else
					pImageInfo.RefCount--;
			}
		}

		/// <summary>
		/// Encodes the bitmap as PNG into memory once. The stream factory then builds a new
		/// MemoryStream over a fresh copy of the bytes on each call, so the ImageSource can be
		/// opened repeatedly and each reader gets its own position. The bitmap itself is neither
		/// released nor disposed here.
		/// </summary>
		public static ImageSource ToImageSource( SKBitmap bitmap )
		{
			SKEncodedImageFormat	format = SKEncodedImageFormat.Png;

			using var image = SKImage.FromBitmap( bitmap );
			using var pData = image.Encode( format, 100 );

			MemoryStream	ms = new MemoryStream();
			pData.AsStream().CopyTo( ms );
			ms.Position = 0;

			return ImageSource.FromStream( () => new MemoryStream( ms.ToArray() ) );
		}
	}

	public class HMImage : ContentView, IElement
	{
		/// <summary>
		/// Length in milliseconds of one breathing cycle. It is read only when the animation is
		/// committed, so a change shows on the next OnEffectChanged.
		/// </summary>
		public static readonly BindableProperty EffectTimeMSProperty 			= BindableProperty.Create( "EffectTimeMS", typeof( uint ), typeof( HMImage ), (uint) 1000, BindingMode.OneWay );

		/// <summary>
		/// Before the view is loaded, a new effect is only stored; OnLoaded applies it later.
		/// </summary>
		public static readonly BindableProperty EffectProperty 					= BindableProperty.Create(
																							 	"Effect",
																								typeof( ImageEffect ),
																								typeof( HMImage ),
																								ImageEffect.NONE,
																								BindingMode.OneWay,
																								propertyChanged :(bindable, oldValue, newValue) =>
																							 	{
																							 		HMDebug.Verify( bindable is HMImage );
		
																									var pImage = (HMImage) bindable;
																									if( pImage.IsLoaded )
																										pImage.OnEffectChanged();
																								});

		/// <summary>
		/// Each change first hands the previous bitmap back to the cache, then takes the new one
		/// and repaints. Because ImageFactory.Load returns a completed task, the await in LoadImage
		/// finishes before InvalidateSurface runs, so the repaint sees the new bitmap.
		/// </summary>
		public static readonly BindableProperty SourceProperty 					= BindableProperty.Create(
																									nameof(Source),
																									typeof( string ),
																									typeof( HMImage ),
																									string.Empty,
																									BindingMode.OneWay,
																									propertyChanged: (bindable, oldvalue, newvalue) =>
																									{
																										HMDebug.Verify( bindable is HMImage );

																										var pImage 		= (HMImage) bindable;

																										pImage			.UnloadImage();
																										pImage			.LoadImage();
																										pImage			.m_ImageView.InvalidateSurface();
																									});

		public static readonly BindableProperty IconColorProperty 				= IElement.CreateProperty(
																							 		nameof(IconColor),
																									typeof( Color ),
																									typeof( HMImage ) );

		/// <summary>
		/// Created once and reused: OnLoaded hooks its paint handler and shows it, and OnUnloaded
		/// unhooks and removes it.
		/// </summary>
		private readonly SKCanvasView 											m_ImageView = new();
		/// <summary>
		/// A shared bitmap counted by ImageFactory. It is handed back through Release and never
		/// disposed here.
		/// </summary>
		private SkiaSharp.SKBitmap 												m_pBitmap;
		private Animation														m_pAnimation;

		public enum ImageEffect
		{
			NONE,
			BREATHING
		};

		public HMImage()
		{
			WidthRequest 		= 24;
			HeightRequest		= 24;

			Loaded				+= OnLoaded;
			Unloaded			+= OnUnloaded;
		}

		/// <summary>
		/// Finalizers run off the UI thread, so the bitmap release is dispatched. When no
		/// dispatcher exists, the bitmap stays counted in the cache.
		/// </summary>
		~HMImage()
		{
			Loaded				-= OnLoaded;
			Unloaded			-= OnUnloaded;

			Dispatcher?.Dispatch( UnloadImage );
		}

		private void OnLoaded( object pSender, EventArgs e )
		{
			m_ImageView.PaintSurface	+= OnImageButtonViewPaintSurface;
			this.Content				= m_ImageView;
		
			OnEffectChanged();
		}

		/// <summary>
		/// Stops the breathing loop and detaches the canvas but keeps m_pBitmap, so a later load
		/// paints again without reloading the resource.
		/// </summary>
		private void OnUnloaded( object pSender, EventArgs args )
		{
			this.AbortAnimation( "Animation" );
			m_pAnimation = null;

			m_ImageView.PaintSurface	-= OnImageButtonViewPaintSurface;
			this.Content				= null;
		}

		public uint EffectTimeMS
		{
			get
			{
				HMDebug.Verify( GetValue( EffectTimeMSProperty ) is uint );
				return (uint) GetValue( EffectTimeMSProperty );
			}
			set
			{
				SetValue( EffectTimeMSProperty, value );
			}
		}

		public ImageEffect Effect
		{
			get
			{
				HMDebug.Verify( GetValue( EffectProperty ) is ImageEffect );
				return (ImageEffect) GetValue( EffectProperty );
			}
			set
			{
				SetValue( EffectProperty, value );
			}
		}

		public string Source
		{
			get
			{
				HMDebug.Verify( GetValue( SourceProperty ) is string );
				return (string) GetValue( SourceProperty );
			}
			set
			{
				SetValue( SourceProperty, value );
			}
		}

		public Microsoft.Maui.Graphics.Color IconColor
		{
			get
			{
				HMDebug.Verify( GetValue( IconColorProperty ) is Color || GetValue( IconColorProperty ) is null );
				return (Color) GetValue( IconColorProperty );
			}
			set
			{
				SetValue( IconColorProperty, value );
			}
		}

		/// <summary>
		/// Stretches the bitmap over the whole canvas rectangle, ignoring its aspect ratio. With
		/// IconColor set, the SrcIn color filter keeps each pixel's alpha but replaces its color,
		/// so the icon shape is drawn in that single color. With no IconColor, the bitmap keeps its
		/// own colors.
		/// </summary>
		private void OnImageButtonViewPaintSurface( object sender, SKPaintSurfaceEventArgs e )
		{
			if( m_pBitmap == null )
				return;

			var							canvas	= e.Surface.Canvas;
			SkiaSharp.SKRect 			info	= e.Info.Rect;

			canvas.Clear();

			using var 					paint	= new SkiaSharp.SKPaint();
			SKColorFilter				pFilter	= null;

			paint.IsAntialias					= true;
			paint.Style							= SKPaintStyle.Fill;
			paint.FilterQuality					= SKFilterQuality.High;

			if( IconColor != null )
			{
				paint.Color						= IconColor.ToSKColor();
				pFilter							= SKColorFilter.CreateBlendMode( paint.Color, SKBlendMode.SrcIn );
				paint.ColorFilter				= pFilter;
			}

			canvas.DrawBitmap( m_pBitmap, info, paint);
			// The filter is disposed only after DrawBitmap, because the paint uses it while
			// drawing.
			pFilter?.Dispose();
		}

		private async void LoadImage()
		{
			if( string.IsNullOrEmpty( Source ) == false )
			{
				var task = ImageFactory.Load( Source );
				if( task != null )
					m_pBitmap = await task;
				else
					m_pBitmap = null;
			}
		}

		private void UnloadImage()
		{
			if( m_pBitmap != null )
			{
				ImageFactory.Release( m_pBitmap );
				m_pBitmap = null;
			}
		}

		/// <summary>
		/// A disabled view is shown at half opacity. A visibility change reruns OnEffectChanged, so
		/// a hidden view stops animating and a shown one starts again.
		/// </summary>
		protected override void OnPropertyChanged( string propertyName )
		{
			base.OnPropertyChanged( propertyName );

			if( propertyName == nameof( IsEnabled) )
				this.Opacity = this.IsEnabled ? 1.0 : 0.5;
			else if( propertyName == nameof( IsVisible ) )
			{
				if( IsLoaded )
					OnEffectChanged();
			}
		}

		/// <summary>
		/// Forces a repaint with the current bitmap and IconColor.
		/// </summary>
		public void OnPropertyChanged()
		{
			m_ImageView.InvalidateSurface();
		}

		/// <summary>
		/// Always resets to a known state first by aborting the named animation and setting opacity
		/// from IsEnabled, so repeated calls never stack animations.
		/// </summary>
		private void OnEffectChanged()
		{
			//
			// First, abort any existing animations
			//
			this.AbortAnimation( "Animation" );
			m_pAnimation = null;
			this.Opacity = this.IsEnabled ? 1.0 : 0.5;

			//
			// If we're not loaded, or not visible, then we don't worry about
			// anything else
			//
			if( IsLoaded == false || IsVisible == false )
				return;

			//
			// Now, handle our effects
			//
			switch( Effect )
			{
				// A value outside the enum trips the debug check and runs no effect.
				default	:
				{
					HMDebug.Verify( false );
					break;
				}
				case ImageEffect.NONE:
				{
					break;
				}
				case ImageEffect.BREATHING:
				{
					// Opacity falls from 1 to 0 over the first half of the cycle. From 0.5 to 0.6
					// no child animation runs, so it stays where the fade ended, near 0. It then
					// rises back to 1. With EffectTimeMS 1000, that is 500 ms fading out, about
					// 100 ms dark and 400 ms fading in, stepped every 16 ms.
					var pAnimation 	= new Animation();
					pAnimation	 	.Add( 0.0, 0.5, new Animation(v => Opacity = v, 1.0d, 0d ));
					pAnimation	 	.Add( 0.6, 1.0, new Animation(v => Opacity = v, 0.0d, 1d ));
					m_pAnimation	= pAnimation; 

					m_pAnimation.Commit( 
							this,
							name:"Animation",
							rate:16,
							length:EffectTimeMS,
							easing:Microsoft.Maui.Easing.Linear,
							repeat:()=>
							{
								// Returning true loops the cycle until AbortAnimation with the
								// same name stops it.
								return true;
							});
					break;
				}
			}
		}
	}
}
