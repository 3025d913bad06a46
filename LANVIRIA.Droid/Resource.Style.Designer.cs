#pragma warning disable 1591

namespace LANVIRIA.Droid {
	
	
	/// <summary>
	///  Bir Android Kaynağı Dizini için Otomatik Oluşturulan Kaynak düzenlemesi.
	///  Bu sınıf oluşturulurken, Android Kaynakları dizinindeki her bir kaynak dosyası için bir statik üye eklenecektir.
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
