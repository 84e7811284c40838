using Microsoft.Win32;
using System.Security.AccessControl;

namespace NordaTro
{
	//Aid -> the activationid construct
	public class Aid
	{
		//alpha.beta:gamma.delta-epsilon
		public int a = 0;//alpha
		/// <summary>
		/// ProcessValidation rejects the license unless a, b, g and d equal its Alpha to Delta
		/// values and pid equals its ProductId.
		/// </summary>
		public int b = 0; //beta
		public int g = 0; //gamma
		public int d = 0; //delta
		public string pid = ""; //product id
		public string reg = ""; //iv registry base
		public string ls = ""; //license string
	}
}
