/*
 * Contract for starting and stopping popup notices about an update.
 */
using System;
using WeltaVan.Logic.Objects;

namespace WeltaVan.Logic.Interfaces
{
    public interface IPopupNotifier
    {
        void StartNotify(Update update);
        void StopNotify();
		event EventHandler Popup;
    }
}
