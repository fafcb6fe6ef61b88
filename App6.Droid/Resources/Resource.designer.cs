#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("App6.Droid.Resource", IsApplication=true)]

namespace App6.Droid
{
	
	
	/// <summary>Helper class that provides access to all compiled android application resources.</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
