/*
 * Wraps the native DalvetraUnityBridge library as static methods that read the player's profile,
 * friends and store data, and that start purchases. Text getters fill a fixed-size StringBuilder:
 * its capacity goes to native code as the buffer size, so longer values are limited by that
 * capacity. Collection getters first learn a count or list of product ids, then read one entry per
 * index. The static constructor registers a native logger before any other bridge call made
 * through Singleton.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace TalvaZa
{
	public static class Singleton
	{
		/// <summary>
		/// P/Invoke declarations. Each string parameter of a marshalled array is converted as an
		/// ANSI char pointer.
		/// </summary>
		private static class DLL
		{
			#region Dalvetra API            
			[DllImport("DalvetraUnityBridge")]
			public static extern uint GetUserId();

			[DllImport("DalvetraUnityBridge")]
			public static extern void GetDalvetraUserName(StringBuilder buffer, int bufferSize);

			[DllImport("DalvetraUnityBridge")]
			public static extern void GetAvatarUrl(StringBuilder buffer, int bufferSize);

			[DllImport("DalvetraUnityBridge")]
			public static extern byte GetGender();

			[DllImport("DalvetraUnityBridge")]
			public static extern void GetFirstName(StringBuilder buffer, int bufferSize);

			[DllImport("DalvetraUnityBridge")]
			public static extern void GetLastName(StringBuilder buffer, int bufferSize);

			[DllImport("DalvetraUnityBridge")]
			public static extern void GetBirthdayDate(StringBuilder buffer, int bufferSize);

			public delegate void Logger(string message);

			[DllImport("DalvetraUnityBridge")]
			public static extern void RegisterLogger(Logger logger);

			[DllImport("DalvetraUnityBridge")]
			public static extern int GetFriendsCount();

			[DllImport("DalvetraUnityBridge")]
			public static extern uint GetFriendId(int index);

			[DllImport("DalvetraUnityBridge")]
			public static extern void GetFriendName(int index, StringBuilder buffer, int bufferSize);

			#endregion

			#region Payments
			[DllImport("DalvetraUnityBridge")]
			public static extern void Purchase(string productId, string additionalInfo);

			[DllImport("DalvetraUnityBridge")]
			public static extern void ConsumePurchase(string purchaseToken);

			/// <summary>
			/// SizeParamIndex=0 tells the marshaller that nProducts is the length of the products
			/// array, so it must match that array's length.
			/// </summary>
			[DllImport("DalvetraUnityBridge")]
			public static extern void GetProductsFormattedPrices(int nProducts, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr,  SizeParamIndex=0)] string[] products,  IntPtr[] prices, int priceNameCapacity);

			/// <summary>
			/// nProducts is passed by reference: the native side reports through it how many
			/// product/token pairs it wrote.
			/// </summary>
			[DllImport("DalvetraUnityBridge")]
			public static extern void GetActivePurchasesTokens(ref int nProducts, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr,  SizeParamIndex=0)] StringBuilder[] products , [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex=0)] StringBuilder[] tokens, int stringCapacity);
			#endregion

			#region Utilities
			[DllImport("DalvetraUnityBridge")]
			public static extern void GetAccessCode(StringBuilder buffer, int bufferSize);
			#endregion
		}
		const string EXCEPTION_MESSAGE = "[DalvetraUnityBridge] Calling dalvetra API without DALVETRA define. Method : {0}";
        
		/// <summary>
		/// The capacity of 256 goes to the native call as the limit on what it may write. Every
		/// string getter below follows this pattern, with its own capacity.
		/// </summary>
		public static string GetUserName() // 1 - Dalvetra User name
		{
			var buffer = new StringBuilder(256);
			DLL.GetDalvetraUserName(buffer, buffer.Capacity);
			return buffer.ToString();
		}

		

		public static string GetAvatarUrl() // 2 - Get avatar url
		{
			var buffer = new StringBuilder(1024);
			DLL.GetAvatarUrl(buffer, buffer.Capacity);
			return buffer.ToString();
		}

		

		public static uint GetUserId() // number 3 - Dalvetra User ID
		{
			return DLL.GetUserId();
		}

		

		public static byte GetGender() // number 4 - Dalvetra Gender
		{
			return DLL.GetGender();
		}

		

		public static string GetFirstName() //5 - Dalvetra First Name
		{
			var buffer = new StringBuilder(256);
			DLL.GetFirstName(buffer, buffer.Capacity);
			return buffer.ToString();
		}

		

		public static string GetLastName() // 6 - Dalvetra Second name
		{
			var buffer = new StringBuilder(256);
			DLL.GetLastName(buffer, buffer.Capacity);
			return buffer.ToString();
		}

		

		public static string GetBirthdayDate() // Number 7- Birthday Date
		{
			var buffer = new StringBuilder(256);
			DLL.GetBirthdayDate(buffer, buffer.Capacity);
			return buffer.ToString();
		}


		/// <summary>The user's friends on the platform: their Dalvetra user ids and names.</summary>
		public static List<KeyValuePair<uint, string>> GetFriends()
		{
			var friends = new List<KeyValuePair<uint, string>>();
			// The count is read once, before the loop. Index i is used for both the name and the
			// id, so each pair refers to the same friend. A count of zero gives an empty list.
			for (int i = 0, n = DLL.GetFriendsCount(); i < n; i++)
			{
				var buffer = new StringBuilder(256);
				DLL.GetFriendName(i, buffer, buffer.Capacity);
				friends.Add(new KeyValuePair<uint, string>(DLL.GetFriendId(i), buffer.ToString()));
			}
			return friends;
		}

        /// <summary>
        /// Holds the logger delegate that native code calls. Keeping it in a static field keeps it
        /// reachable, so the garbage collector cannot reclaim it while the native side still holds
        /// its function pointer.
        /// </summary>
        private static DLL.Logger agh;

        /// <summary>
        /// Runs before the first use of any Singleton member, so native log messages reach Unity's
        /// error log from the first bridge call onward.
        /// </summary>
        static Singleton()
        {
            DLL.RegisterLogger(agh = s => UnityEngine.Debug.LogError(s));
        }
		

		public static void Purchase(string productId, string additionalInfo)
		{
			DLL.Purchase(productId, additionalInfo);
		}
		
		public static void ConsumePurchase(string purchaseToken)
		{
			DLL.ConsumePurchase(purchaseToken);
		}
		
		public static Dictionary<string, string> GetProductsFormattedPrices()
		{
			var productIds  = Loot.CrystalPacks.ProductId2ItemId.Keys.ToArray();
			// One unmanaged 1024-byte buffer per product id. The native side writes a formatted
			// price into each one, and the buffers follow the order of productIds.
			var pricesBuffers = new IntPtr[productIds.Length];
			for (int i = 0; i < pricesBuffers.Length; i++)
				pricesBuffers[i] = Marshal.AllocHGlobal(1024);
			DLL.GetProductsFormattedPrices(productIds.Length, productIds, pricesBuffers, 1024);
			var result = new Dictionary<string, string>();
			// Each buffer is read as an ANSI string, keyed by the product id at the same index,
			// and then freed. With three product ids, three buffers are allocated, filled, read
			// and released, giving three entries.
			for (int i = 0; i < pricesBuffers.Length; i++)
			{
				result[productIds[i]] = Marshal.PtrToStringAnsi(pricesBuffers[i]);
				Marshal.FreeHGlobal(pricesBuffers[i]);
			}
			return result;
		}
		
		public static void GetActivePurchasesTokens(out List<string> productsIds, out List<string> purchaseTokens)
		{
			int nProducts = 0;
            int stringCapacity = 1024;
            // At most 50 purchases can be returned. Each slot gets product and token buffers of
            // stringCapacity characters.
            const int MaxPurchases = 50;

            StringBuilder[] products = new StringBuilder[MaxPurchases];
            StringBuilder[] tokens = new StringBuilder[MaxPurchases];

            for (int i = 0; i < MaxPurchases; i++) {
                products[i] = new StringBuilder(stringCapacity);
                tokens[i] = new StringBuilder(stringCapacity);
            }

            DLL.GetActivePurchasesTokens(ref nProducts, products, tokens, stringCapacity);

            productsIds = new List<string>();
            purchaseTokens = new List<string>();

			// Only the first nProducts slots are read. With nProducts = 2, both lists get two
			// entries, and the product and token at the same index belong together.
			for (int i = 0; i < nProducts; ++i)
            {
                productsIds.Add(products[i].ToString());
                purchaseTokens.Add(tokens[i].ToString());
            }
		}
		
		public static string GetAccessCode() // number 1 - Dalvetra Access Code
		{
			var buffer = new StringBuilder(1024);
			DLL.GetAccessCode(buffer, buffer.Capacity);
			return buffer.ToString();
		}
	}
}
