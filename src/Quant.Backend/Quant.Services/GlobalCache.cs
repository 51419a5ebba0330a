/*
 * Process-wide holders for the market data API object and its data and error callbacks. Also holds
 * this machine's network identity: the MAC address of the first active non-loopback interface, as
 * uppercase hex without separators, and an IPv4 address.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Quant.UnifiedApi;

namespace Quant.Services
{
	/// <summary>
	/// 全局缓存：行情接口及其回调
	/// </summary>
	public static partial class GlobalCache
	{
		/// <summary>
		/// 行情接口
		/// </summary>
		public static ApiService MdApi { get; set; }

		/// <summary>
		/// 行情数据回调，会话存续期间须保持引用
		/// </summary>
		public static SipMarketApi.ONRECEIVEDATA ReceiveData { get; set; }

		/// <summary>
		/// 行情错误回调
		/// </summary>
		public static SipMarketApi.ONERRORMSG ErrorMsg { get; set; }

		/// <summary>
		/// 本机第一块在用网卡的地址
		/// </summary>
		public static string MacAddress { get; } = NetworkInterface.GetAllNetworkInterfaces()
			.Where(p => p.OperationalStatus == OperationalStatus.Up && p.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			.Select(p => p.GetPhysicalAddress().ToString()).DefaultIfEmpty(string.Empty).First();

		/// <summary>
		/// 本机IPv4地址，取不到时为127.0.0.1
		/// </summary>
		public static string PublicIP
		{
			// Recomputed on each read, unlike MacAddress, which is read once when the type
			// initializes.
			get
			{
				try
				{
					// Resolves the host's own name and takes the first IPv4 address that is not
					// loopback.
					return Dns.GetHostAddresses(Dns.GetHostName()).Where(p => p.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(p))
						.Select(p => p.ToString()).DefaultIfEmpty("127.0.0.1").First();
				}
				catch (SocketException)
				{
					return "127.0.0.1";
				}
			}
		}
	}
}
