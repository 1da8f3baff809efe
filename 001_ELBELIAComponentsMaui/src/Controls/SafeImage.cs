/*
 * Wraps the platform Image with a string Source that is turned into an ImageSource asynchronously,
 * where only the latest request may change the shown image. Each Source change or load increments
 * m_LoadVersion, cancels the previous token source and starts a new LoadImageAsync carrying that
 * version. Unloading increments the version, cancels and clears the image. Results and errors of
 * older requests are dropped because their version no longer matches or their token is cancelled.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using ELBELIA.Debug;

namespace ELBELIA.Components.Maui.Controls
{
	public class SafeImage : Image
	{
		/// <summary>
		/// Hides Image.SourceProperty with a string property. The resolved ImageSource is written
		/// to base.Source, never to this one.
		/// </summary>
		public new static readonly BindableProperty SourceProperty =
			BindableProperty.Create(
				nameof(Source),
				typeof(string),
				typeof(SafeImage),
				string.Empty,
				propertyChanged: (bindable, oldvalue, newvalue) =>
				{
					HMDebug.Verify( bindable is SafeImage );

					var pSafeImage = (SafeImage) bindable;
					pSafeImage.OnSourceChanged();
				});

		/// <summary>
		/// Request counter. A load applies its result only if the number it captured is still
		/// current.
		/// </summary>
		private int m_LoadVersion;
		private CancellationTokenSource m_pLoadCts;

		public new string Source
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

		public SafeImage()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private async Task LoadImageAsync( int loadVersion, CancellationToken cancellationToken )
		{
			var source = Source?.Trim() ?? string.Empty;

			if( string.IsNullOrEmpty( source ) == false )
			{
				try
				{
					var imageSource = await CreateImageSourceAsync( source, cancellationToken );
					// Checked again after the await, because cancellation can arrive while the
					// file is being read.
					cancellationToken.ThrowIfCancellationRequested();

					if( imageSource != null && loadVersion == m_LoadVersion )
					{
						base.Source = imageSource;
					}
				}
				catch( OperationCanceledException )
				{
					// A newer load request or the view was unloaded.
				}
				catch( FileNotFoundException ex )
				{
					// FileNotFoundException derives from IOException, so this catch must come
					// first to get its own message. In every catch the image is cleared only for
					// the current request, so an old failing load never blanks a newer image.
					Console.WriteLine( "File does not exist: " + ex.FileName );
					if( cancellationToken.IsCancellationRequested == false && loadVersion == m_LoadVersion )
						UnloadImage();
				}
				catch( IOException ex )
				{
					Console.WriteLine( "IO error: " + ex.Message );
					if( cancellationToken.IsCancellationRequested == false && loadVersion == m_LoadVersion )
						UnloadImage();
				}
				catch( Exception e )
				{
					Console.WriteLine( "Failed to load image: " + e.Message );
					if( cancellationToken.IsCancellationRequested == false && loadVersion == m_LoadVersion )
						UnloadImage();
				}
			}
			else
				UnloadImage();
		}

		/// <summary>
		/// A fully qualified path is read into memory here, so read errors and cancellation surface
		/// inside LoadImageAsync, and the stream factory wraps the same byte array on each call.
		/// Any other string goes to ImageSource.FromFile.
		/// </summary>
		private async Task<ImageSource?> CreateImageSourceAsync( string source, CancellationToken cancellationToken )
		{
			if( Path.IsPathFullyQualified( source ) )
			{
				var imageBytes = await File.ReadAllBytesAsync( source, cancellationToken );
				cancellationToken.ThrowIfCancellationRequested();

				return ImageSource.FromStream( () => new MemoryStream( imageBytes ) );
			}

			return ImageSource.FromFile( source );
		}

		private void UnloadImage()
		{
			base.Source = null;
		}

		/// <summary>
		/// Cancels, then always disposes and drops the token source, so the next request creates a
		/// fresh one.
		/// </summary>
		private void CancelPendingLoad()
		{
			try
			{
				m_pLoadCts?.Cancel();
			}
			catch
			{
				// Ignore cancellation races from concurrent source/unload updates.
			}
			finally
			{
				m_pLoadCts?.Dispose();
				m_pLoadCts = null;
			}
		}

		private void OnLoaded( object sender, EventArgs e )
		{
			OnSourceChanged();
		}

		private void OnUnloaded( object sender, EventArgs e )
		{
			Interlocked.Increment( ref m_LoadVersion );
			CancelPendingLoad();
			UnloadImage();
		}

		/// <summary>
		/// Also runs on Loaded, so a Source set before loading is loaded again when the view
		/// appears. A blank or whitespace-only Source clears the image.
		/// </summary>
		private void OnSourceChanged()
		{
			var loadVersion = Interlocked.Increment( ref m_LoadVersion );
			CancelPendingLoad();

			var source = Source?.Trim() ?? string.Empty;
			if( string.IsNullOrEmpty( source ) )
			{
				UnloadImage();
				return;
			}

			m_pLoadCts = new CancellationTokenSource();
			// The task is not awaited; LoadImageAsync catches the errors of its loading step
			// itself.
			_ = LoadImageAsync( loadVersion, m_pLoadCts.Token );
		}
	}
}
