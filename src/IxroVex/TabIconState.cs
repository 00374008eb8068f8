/*
 * Holds the LED state of one tab. Only real changes, as reported by SetAndNotify, are forwarded to
 * AllActionsActivityStatesHandler.
 */
using ManagedInterfaces;

namespace IxroVex
{
    public class TabIconState : BindableObject
    {
        public TabIconState(ETabButtonsSelection type)
        {
            tabType = type;
            ledState = ELedState.None;
        }

        /// <summary>
        /// This is the key under which the state is reported to the global handler.
        /// </summary>
        private ETabButtonsSelection tabType;

        private ELedState ledState;
        public ELedState LedState
        {
            get { return ledState; }
            set
            {
                if (SetAndNotify(ref ledState, value))
                {
                    AllActionsActivityStatesHandler.Instance.onTabActivityStatusChanged(tabType, ledState);
                }
            }
        }
    }
}
