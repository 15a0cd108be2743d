#pragma warning disable 1591

namespace CALLERIA.Droid {
	
	
	/// <summary>Aapt-generated resource type that provides access to Android resources (e.g. layouts, string literals, etc) within the application.</summary>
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
