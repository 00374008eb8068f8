/*
 * Singleton that exposes the ShowCoverPicture setting stored in CommonConfig.Instance as a
 * bindable property. It writes through to config and, only on an actual change, raises both a
 * property notification and a plain event.
 */
using System;
using ManagedConfig;
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// manages Global status and state informations for singleton
    /// </summary>
    public class GlobalInformation : BindableObject
    {
        public static GlobalInformation Instance { get; private set; }

        static GlobalInformation()
        {
            Instance = new GlobalInformation();
        }

        public bool IsShowCoverPicture { get { return CommonConfig.Instance.ShowCoverPicture; }
            set 
            {                
                if (CommonConfig.Instance.ShowCoverPicture != value)
                {
                    CommonConfig.Instance.ShowCoverPicture = value;
                    Notify("IsShowCoverPicture");
                    
                    if (IsShowCoverPicture_PropertyChanged != null)
                    {
                        // The event's sender is the new boolean value boxed, not this object, so
                        // handlers read the new state from sender.
                        IsShowCoverPicture_PropertyChanged(this.IsShowCoverPicture, EventArgs.Empty);                        
                    }                    
                }
            } 
        }


        public event EventHandler IsShowCoverPicture_PropertyChanged;        
    }
}
