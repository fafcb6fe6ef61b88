#pragma warning disable 1591

namespace App6.Droid {
	
	
	/// <summary>Helper class that provides access to all compiled android application resources.</summary>
	public partial class Resource {
	}
}
#pragma warning restore 1591
