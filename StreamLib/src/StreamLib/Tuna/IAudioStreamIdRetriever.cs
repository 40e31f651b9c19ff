/*
 * Declares what an audio stream id source must offer: connection state with a change event, the
 * ids, a genre id, forward and back movement, initialisation and property-change notification.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace StreamLib.Tuna {
    internal interface IAudioStreamIdRetriever : INotifyPropertyChanged {
        bool IsConnected { get; }
        IEnumerable<int> AudiostreamIds { get; }
        int Genre { get; set; }
        event System.EventHandler ConnectionStatusChange;
        void MoveNext();
        void MovePrevious();
        void Init();
        void SetGenreNoNotify(int genreId);
    }
}
