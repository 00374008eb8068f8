/*
 * Holds the login state shown by the interface as one shared bindable object: anonymous or named,
 * the logged-in name, and the fb link. The static constructor creates the single Instance, and the
 * private constructor stops other instances from being made, apart from the detached snapshot from
 * createTemporaryCopyOfInstance. Setters also raise notifications for dependent properties such as
 * SignInButtonState and Is_NOT_FbLogined.
 */
namespace IxroVex
{
    public class TormeraLoginDataModel : ManagedInterfaces.BindableObject
    {
        public static TormeraLoginDataModel Instance { get; private set; }

        static TormeraLoginDataModel()
        {
            // Created once before the class is first used, so Instance is never null.
            Instance = new TormeraLoginDataModel();
        }

        /// <summary>
        /// Starts anonymous, with no names and no fb link.
        /// </summary>
        private bool isAnonymousLogin = true;

        private string loginedUsername = null;
        private string fbLoginedUsername = null;

        private bool isFbLogined = false;
        private bool isFbLoginTemporary = false;

        private TormeraLoginDataModel()
        {
        }

        public static TormeraLoginDataModel createTemporaryCopyOfInstance()
        {
            // Copies the current values into a separate object, so later changes to Instance do
            // not reach the copy, and the copy's notifications reach only its own bindings. The
            // object initializer can use the private setters because it runs inside the class.
            return new TormeraLoginDataModel
            {
                IsAnonymousLogin = TormeraLoginDataModel.Instance.IsAnonymousLogin,                
                LoginedUsername = TormeraLoginDataModel.Instance.LoginedUsername,
                FbLoginUsername = Instance.FbLoginUsername,
                IsFbLogined = Instance.IsFbLogined,
                IsFbLoginTemporary = Instance.IsFbLoginTemporary
            };
        }

        //Note: login account can be signed in or anonymous (signed out) - never null - till now
        public bool IsAnonymousLogin
        {
            get { return isAnonymousLogin; }
            set { 
                SetAndNotify(ref isAnonymousLogin, value, "IsAnonymousLogin", "SignInButtonState"); // trigger the appropriate event
            }
        }

        //used in settings: in Stash on Stash PC the state does not change but is not clickable, on all other platforms the displayed text reflects the state
        public int SignInButtonState
        {
            // Four states: Stash PC gives 2 when anonymous and 3 when signed in, while other
            // platforms give 0 and 1.
            get
            {
                if(TormeraInfo.Instance.IsStashPC) //Stash PC
                {
                    if(IsAnonymousLogin)
                    {
                        return 2; //show Username, no login/logout possible and no arrow displayed
                    }
                    else
                    {
                        return 3; //signed in: show 'Sign off' with arrow
                    }
                }
                //the rest (Stash PC app, CarStash Device)
                if (IsAnonymousLogin)
                {
                    return 0; //signed out: show 'Sign in'
                }
                else
                {              
                    return 1; //signed in: show 'Sign off'
                }
            }            
        }

        public string LoginedUsername
        {   
            get { return loginedUsername; }
            set { SetAndNotify(ref loginedUsername, value,"LoginedUsername"); }
        }

        public string FbLoginUsername
        {
            get { return fbLoginedUsername; }
            set { SetAndNotify(ref fbLoginedUsername, value, "FbLoginUsername"); }
        }

        public bool IsFbLogined
        {
            get { return isFbLogined; }
            // Notifies the inverse property as well, so bindings to either stay in step.
            private set { SetAndNotify(ref isFbLogined, value, "IsFbLogined", "Is_NOT_FbLogined"); } 
        }

        public bool Is_NOT_FbLogined
        {
            get { return !IsFbLogined; }
        }

        public bool IsFbLoginTemporary
        {
            get { return isFbLoginTemporary; }
            // Plain field write, with no change notification.
            private set { isFbLoginTemporary = value; }
        }
        
        public void setFbLogin(string fbUsername, bool isFbTemporary)
        {
            // An empty name clears everything and ignores isFbTemporary; a non-empty name marks
            // the link and keeps the temporary flag as given. Example: ("", true) leaves
            // IsFbLoginTemporary false.
            if (string.IsNullOrEmpty(fbUsername)) //NULL or empty string
            {                
                IsFbLogined = false;
                FbLoginUsername = string.Empty;
                IsFbLoginTemporary = false;
            }
            else
            {
                IsFbLogined = true;
                FbLoginUsername = fbUsername;
                IsFbLoginTemporary = isFbTemporary;
            }
        }                    
    }
}
