/*
 * Exposes the model's License singleton to bindings through a singleton of its own, created
 * lazily. After a registration, IsRegistredChanged raises change notices for the three license
 * properties so bound views read them again. RegisterVM calls it once the license has reloaded.
 */
using ZipItModel;

namespace ZipItVM
{
	public class LicenseVM : BaseVM
	{
		private static LicenseVM _instance;

		public static LicenseVM Instance
		{
			get
			{
				if (_instance == null)
					_instance = new LicenseVM();
				return _instance;
			}
		}

		#region VM Data

		public License License
		{
			get
			{
				return License.Instance;
			}
		}

		#endregion

		#region Public Acess

		public bool IsRegistered
		{
			get
			{
				return License.IsRegistered;
			}
		}

		public string LicensedToName
		{
			get
			{
				return License.LicensedToName;
			}
		}

		public string LicensedToLastname
		{
			get
			{
				return License.LicensedToLastname;
			}
		}

		public void IsRegistredChanged()
		{
			OnPropertyChanged("IsRegistered");
			OnPropertyChanged("LicensedToName");
			OnPropertyChanged("LicensedToLastname");
		}

		#endregion
	}
}
