/*
 * Feeds a list view from an Items list. The owner clears and refills that list, then calls
 * NotifyDataSetChanged. Each row, and any view passed to SetupItem, gets a signal icon looked up
 * by drawable name. A single colour tints both the icon and the SSID text, chosen by whether the
 * network is saved, recently checked or open.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;

namespace JalbeTor.Warraider.Activities.Main
{
    public class ScannedNetworksListAdapter : BaseAdapter<WifiNetwork> {

        private readonly Activity _context;

        public List<WifiNetwork> Items { get; } = new List<WifiNetwork>();

        public ScannedNetworksListAdapter(Activity context)
        {
            _context = context;
        }

        /// <summary>
        /// The position serves as the id, so ids are not stable across refills.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override WifiNetwork this[int position] => Items[position];

        public override int Count => Items.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            WifiNetwork network = Items[position];
            // A recycled row is reused when one is offered; otherwise a new row is inflated with
            // no parent.
            View itemView = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.WifiListItem, null);

            SetupItem(itemView, network);

            return itemView;
        }

        public void SetupItem(View itemView, WifiNetwork network)
        {
            // Forces the view visible on every call, including the current-network panel.
            itemView.Visibility = ViewStates.Visible;

            // The same colour tints both the icon and the SSID text.
            int color = ContextCompat.GetColor(_context, GetColorResourceIdFromNetwork(network));

            var wifiLevelImageView = itemView.FindViewById<ImageView>(Resource.Id.wifiLevelImageView);
            wifiLevelImageView.SetImageResource(GetImageViewResourceIdFromNetwork(network));
            wifiLevelImageView.SetColorFilter(new Color(color));

            var ssidTextView = itemView.FindViewById<TextView>(Resource.Id.ssidTextView);
            ssidTextView.Text = network?.Ssid;
            ssidTextView.SetTextColor(new Color(color));
        }
            
        private int GetImageViewResourceIdFromNetwork(WifiNetwork network)
        {
            string resourceName;

            if (network != null)
            {
                // Maps a percentage to 0–5 bars, rounding up. For example, 45% gives 2.25, which
                // becomes 3 and builds ic_signal_wifi_3_bar_black_24dp; any value above zero shows
                // at least one bar.
                double levelBars = Math.Ceiling(network.LevelPercentage / 100d * 5d);
                bool isEncrypted = (network.Security != WifiNetworkSecurity.None);
                resourceName = $"ic_signal_wifi_{levelBars}_bar{(isEncrypted ? "_lock" : string.Empty)}_black_24dp";
            }
            else
            {
                resourceName = "ic_signal_wifi_off_black_24dp";
            }

            // GetIdentifier returns 0 when no drawable has the built name.
            return _context.Resources.GetIdentifier(resourceName, "drawable", _context.PackageName);
        }

        /// <summary>
        /// The checks run in priority order: saved networks first, then networks checked and not
        /// yet obsolete, then open networks (stateSecured). Everything else, including null, gets
        /// stateScanned.
        /// </summary>
        private int GetColorResourceIdFromNetwork(WifiNetwork network)
        {
            if (network != null)
            {
                if (network.IsKnown)
                {
                    return Resource.Color.stateKnown;
                }

                // CheckTime at DateTime.MinValue means the network was never checked.
                if ((network.CheckTime > DateTime.MinValue) && (!network.IsNetworkCheckObsolete))
                {
                    return Resource.Color.stateKnownRecently;
                }

                if (network.Security == WifiNetworkSecurity.None)
                {
                    return Resource.Color.stateSecured;
                }
            }

            return Resource.Color.stateScanned;
        }

    }
}
