/*
 * Plays one of four bundled raw sounds through a single reused MediaPlayer, which is created on
 * the first PlaySound. Each call resets the player, points it at an android.resource URI built
 * from the resource ID, prepares it synchronously and starts it, which cuts off any sound still
 * playing. Release frees the player, and a later PlaySound creates a new one.
 */
using System;
using Android.Content;
using Android.Media;
using Uri = Android.Net.Uri;

namespace JalbeTor.Warraider
{
	public class NotificationPlayer
	{
		public enum NotificationSound
		{
			Connecting = 0,
			InternetUnavailable = 1,
			InternetAvailable = 2,
			Disconnected = 3
		}

		public Context Context { get; }
		private MediaPlayer _player;

		public NotificationPlayer(Context context)
		{
			Context = context;
		}

		public void PlaySound(NotificationSound sound)
		{
			if (_player == null)
			{
				_player = new MediaPlayer();
			}
			// Reset returns the player to idle, so SetDataSource is allowed again after an earlier
			// play.
			_player.Reset();
			_player.SetDataSource(Context, ResourceIDToUri(Context, GetResourceIDFromWarraiderSound(sound)));
			_player.Prepare();
			_player.Start();
		}

		public void Release()
		{
			if (_player != null)
			{
				_player.Reset();
				_player.Release();
				_player = null;
			}
		}

		private int GetResourceIDFromWarraiderSound(NotificationSound sound)
		{
			switch (sound)
			{
				case NotificationSound.Connecting:
					return Resource.Raw.Connecting;
				case NotificationSound.InternetAvailable:
					return Resource.Raw.InternetAvailable;
				case NotificationSound.InternetUnavailable:
					return Resource.Raw.InternetUnavailable;
				case NotificationSound.Disconnected:
					return Resource.Raw.Disconnected;
				default:
					throw new ArgumentOutOfRangeException(nameof(sound));
			}
		}

		public static Uri ResourceIDToUri(Context context, int resID)
		{
			return Uri.Parse("android.resource://" + context.Resources.GetResourcePackageName(resID) + '/' +
			                 context.Resources.GetResourceTypeName(resID) + '/' +
			                 context.Resources.GetResourceEntryName(resID));
		}
	}
}
