namespace App6.Droid {
    
    
    /// <summary>
    ///  Defines all symbolic names for Android resources.
    ///  This class is generated and can not be edited
    /// </summary>
    public partial class Resource {
        
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
