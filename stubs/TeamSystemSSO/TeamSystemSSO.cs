// Stand-in for the TeamSystem single sign-on client of the outside assembly
// Norvovan.Windows.Controls, which can't be had here. It is a plain sign-in client: Login posts
// the TeamSystem ID and password to the sign-in service's LoginApi URL and hands back the reply
// (the server stand-in in stubs/NorvovanServer answers it), or null when the call fails.
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace Norvovan.Windows.Controls
{
	public class TeamSystemSSO
	{
		/// <summary>"0" when the service accepted the call.</summary>
		public string StatusCode { get; set; }
		public bool IsAuthenticated { get; set; }
		public int IdSubject { get; set; }
		/// <summary>Temporary key; Norvovan is then asked to log in with SHA1(ticket + Key).</summary>
		public string Key { get; set; }
		public string IpCode { get; set; }

		public static TeamSystemSSO Login(string loginApiUrl, string teamSystemId, string password)
		{
			try
			{
				using (var http = new HttpClient())
				{
					var form = new FormUrlEncodedContent(new Dictionary<string, string> {
						{ "TeamSystemId", teamSystemId ?? "" },
						{ "Password", password ?? "" } });
					HttpResponseMessage reply = http.PostAsync(loginApiUrl, form).Result;
					if (!reply.IsSuccessStatusCode)
						return null;
					return JsonConvert.DeserializeObject<TeamSystemSSO>(reply.Content.ReadAsStringAsync().Result);
				}
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
