/*
 * Static integer speed presets, built from multiples of 1024 or from presets declared above them.
 */
using System.Security.Cryptography;
using System.Timers;
using System.Web.Security;


namespace Valdemex.Utils
{
	public sealed class ConnectionSpeed
	{
		public static readonly int Unlimited = 0;
		public static readonly int Modem56k = 7 * 1024;
		public static readonly int Dsl256k = 32 * 1024;
		/// <summary>
		/// Static initializers run in textual order, so bases must stay above, e.g. 3 × 32768 =
		/// 98304.
		/// </summary>
		public static readonly int Dsl768k = 3 * Dsl256k;
		public static readonly int DslCable2M = 8 * Dsl256k;
		public static readonly int DslCable10M = 40 * Dsl256k;
		public static readonly int DslCable100M = 10 * DslCable10M;
	}
}
