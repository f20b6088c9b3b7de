/*
 * Checks registration keys against a user name and stores license records in the registry. In the
 * signed scheme, JI splits the decoded key into a 40-byte signature and a payload, unmasks the
 * payload and verifies the signature with the public key. WI reads a name and key from HKLM and
 * turns the result into an AJ license. PI, YI and DI read and write serialized AJ blobs under
 * HKCU. In the numeric scheme, II reads digit groups from the key, unmasks a value and checks a
 * name hash, then applies per-product flag rules. Registry and decode failures are caught and end
 * in null or 0.
 */
namespace A
{
  internal class KJ
  {
    public KJ()
    {
    }
  }

  /// <summary>
  /// The attribute removes the runtime's stack-walk permission check on calls into unmanaged code
  /// from this class.
  /// </summary>
  [System.Security.SuppressUnmanagedCodeSecurity]
  internal class WJ
  {
    /// <summary>
    /// Calls the RunNonElevated export of the native VistaHelper library with a file, its
    /// arguments, a working directory and a window handle, each string passed as a UTF-16 pointer,
    /// and returns the native int result.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("VistaHelper", EntryPoint = "RunNonElevated", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    internal static extern int Q([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string fileName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string arguments, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string directory, System.IntPtr window);

    public WJ()
    {
    }
  }
}

namespace A
{
  /// <summary>
  /// Instance members answer product-level questions. Static members do key checking and registry
  /// storage, and the class holds no state beyond its constants and the public key bytes.
  /// </summary>
  internal class ZJ : MJ
  {
    public ZJ()
    {
    }

    /// <summary>
    /// Result of the numeric key parse and validate steps; parsing sets Valid even when the later
    /// hash check rejects the key.
    /// </summary>
    private enum KeyCheck
    {
      Invalid,
      Valid
    }

    /// <summary>
    /// Product identifiers used by QI, RI, II and CI; H and E hold the same value.
    /// </summary>
    internal const uint Q = 4640468u;

    internal const uint R = 4532294u;

    internal const uint J = 4544729u;

    internal const uint P = 4543403u;

    internal const uint K = 838973u;

    internal const uint W = 1246695u;

    internal const uint D = 1246683u;

    internal const uint C = 1246393u;

    internal const uint Z = 1246420u;

    internal const uint S = 1246712u;

    internal const uint N = 202820u;

    internal const uint L = 164752u;

    internal const uint T = 4544819u;

    internal const uint A = 4641066u;

    internal const uint O = 4641069u;

    internal const uint V = 4641106u;

    internal const uint H = 4541264u;

    internal const uint E = 4541264u;

    internal const uint F = 4543713u;

    internal const uint M = 4544730u;

    internal const uint G = 4543409u;

    internal const uint B = 4543410u;

    internal const uint UQ = 4543710u;

    internal const uint QQ = 4640469u;

    internal const uint RQ = 4538027u;

    internal const uint IQ = 4544732u;

    internal const uint JQ = 4543404u;

    internal const uint PQ = 4543703u;

    internal const uint KQ = 4544731u;

    internal const uint WQ = 4543704u;

    internal const uint YQ = 4543705u;

    internal const uint DQ = 4543711u;

    internal const uint CQ = 4641072u;

    internal const uint ZQ = 4642337u;

    internal const uint SQ = 4543407u;

    internal const uint NQ = 4642339u;

    internal const uint LQ = 4538032u;

    internal const uint TQ = 4642340u;

    /// <summary>
    /// Small integer codes 0 to 3, the same range as the literal values QI returns.
    /// </summary>
    internal const int AQ = 0;

    internal const int OQ = 1;

    internal const int VQ = 2;

    internal const int HQ = 3;

    /// <summary>
    /// Constants for the older numeric scheme, used only by ParseLegacyKey and ValidateLegacyKey
    /// for product 202820.
    /// </summary>
    private const uint LegacyCharWeight = 113u;

    private const ulong LegacyHashSeed = 36211126412uL;

    private const ulong LegacyHashMultiplier = 89205781849uL;

    private const ulong LegacyHashModulus = 90981233uL;

    private const ulong LegacyHashOffset = 32978124923uL;

    /// <summary>
    /// Passed to SJ.W as the verification key in JI and returned by UI.
    /// </summary>
    private static readonly byte[] PublicKeyBlob = System.Text.Encoding.ASCII.GetBytes("PUBLIC_KEY_PLACEHOLDER");

    private const uint LegacyValueOffset = 53u;

    private const uint LegacyValueMask = 52925127u;

    /// <summary>
    /// Constants for the current numeric scheme, used by ParseKey and ValidateKey.
    /// </summary>
    private const uint CharWeight = 137u;

    private const ulong HashSeed = 29019826417uL;

    private const ulong HashMultiplier = 79205781869uL;

    private const ulong HashModulus = 92132347uL;

    private const ulong HashOffset = 35519612497uL;

    private const uint ValueOffset = 59u;

    private const uint ValueMask = 53775691u;

    /// <summary>
    /// Bits of the unmasked key value: 2048 and 256 select edition and upgrade in II, 1024 makes
    /// both validators reject the key, and the low 8 bits give a quantity from 0 to 255.
    /// </summary>
    private const uint EditionFlag = 2048u;

    private const uint DisabledFlag = 1024u;

    private const uint UpgradeFlag = 256u;

    private const uint QuantityMask = 255u;

    /// <summary>
    /// Name bytes after the first 100 do not change the hash.
    /// </summary>
    private const int MaxHashedChars = 100;

    /// <summary>
    /// Returns the registration decoded from a signed key, or null when the key is too short, fails
    /// to decode, fails the signature or has the OJ.K bit; any exception also gives null.
    /// </summary>
    internal static TJ JI(string name, string key)
    {
      TJ result;
      try
      {
        WQ decoder = new WQ();
        string normalizedKey = NJ.W(key);
        byte[] data = decoder.D(normalizedKey);
        // Needs more than 40 bytes so the payload has at least one byte after the signature.
        if (data.Length > 40)
        {
          byte[] signature = new byte[40];
          byte[] payload = new byte[data.Length - 40];
          System.Array.Copy(data, 0, signature, 0, 40);
          System.Array.Copy(data, 40, payload, 0, payload.Length);
          // Byte i of the payload is XORed with the signature byte counted from its end:
          // payload[0] with signature[39], payload[1] with signature[38]. A payload over 40 bytes
          // reaches a negative index, throws, and ends in null through the catch.
          for (int i = 0; i < payload.Length; i++)
          {
            int index = signature.Length - 1 - i;
            payload[i] ^= signature[index];
          }
          TJ registration = new TJ(name, payload);
          // The signature covers the bytes from registration.CQ(), not the raw payload, so the
          // check runs after TJ has been built.
          if (SJ.W(registration.CQ(), signature, PublicKeyBlob) && (registration.LQ & OJ.K) == 0u)
          {
            return registration;
          }
        }
      }
      catch (System.Exception)
      {
      }
      result = null;
      return result;
    }

    /// <summary>
    /// Tries the paths in order and keeps the first one that yields a record. If none does and
    /// createDefault is set, it builds a fresh AJ. UQ(context) runs on whatever is returned, so
    /// read and new records are set up the same way.
    /// </summary>
    internal static AJ PI(LJ context, string[] keyPaths, bool createDefault)
    {
      int index = 0;
      AJ result = null;
      while (index < keyPaths.Length && result == null)
      {
        result = ZJ.ReadLicenseData(keyPaths[index]);
        index++;
      }
      bool flag = result == null & createDefault;
      if (flag)
      {
        result = new AJ(context);
      }
      bool flag2 = result != null;
      if (flag2)
      {
        result.UQ(context);
      }
      return result;
    }

    /// <summary>
    /// Opens the HKCU key read-only and builds an AJ from its "Data" value. A missing key, a value
    /// that is not a byte array, or any exception, including one from the AJ constructor, gives
    /// null.
    /// </summary>
    private static AJ ReadLicenseData(string keyPath)
    {
      AJ result = null;
      try
      {
        using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, false))
        {
          bool flag = registryKey != null;
          if (flag)
          {
            byte[] data = registryKey.GetValue("Data") as byte[];
            bool flag2 = data != null;
            if (flag2)
            {
              result = new AJ(data);
            }
          }
        }
      }
      catch (System.Exception)
      {
      }
      return result;
    }

    /// <summary>
    /// Builds a license from the registration name and key under HKLM. It returns null when either
    /// value is missing or empty, the key fails JI, or the license reports PQ as false after UQ.
    /// </summary>
    internal static AJ WI(LJ context, string keyPath)
    {
      string registrationName = null;
      string registrationKey = null;
      try
      {
        using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath, false))
        {
          bool flag = registryKey != null;
          if (flag)
          {
            registrationName = (registryKey.GetValue("RegistrationName") as string);
            registrationKey = (registryKey.GetValue("RegistrationKey") as string);
          }
        }
      }
      catch (System.Exception)
      {
      }
      bool flag2 = !string.IsNullOrEmpty(registrationName) && !string.IsNullOrEmpty(registrationKey);
      if (flag2)
      {
        TJ registration = ZJ.JI(registrationName, registrationKey);
        bool flag3 = registration != null;
        if (flag3)
        {
          AJ license = new AJ(context);
          // NQ values 3, 1 and 0 map to states D, P and K; any other value leaves the state set by
          // the AJ constructor.
          bool flag4 = registration.NQ == 3u;
          if (flag4)
          {
            license.State = HJ.D;
          }
          else
          {
            bool flag5 = registration.NQ == 1u;
            if (flag5)
            {
              license.State = HJ.P;
            }
            else
            {
              bool flag6 = registration.NQ == 0u;
              if (flag6)
              {
                license.State = HJ.K;
              }
            }
          }
          license.RegistrationName = registrationName;
          // Stores the normalized key, not the raw registry text, so it matches what JI checked.
          license.RegistrationKey = NJ.W(registrationKey);
          license.Quantity = (int)registration.AQ;
          license.RegFlags = registration.LQ;
          license.LastLicenseServiceUpdate = default(System.DateTime?);
          license.LicenseType = registration.VQ;
          // The expiry is counted in days from the fixed TJ.RQ date: an OQ of 30 gives a date 30
          // days after TJ.RQ.
          license.ExpirationDate = new System.DateTime?(TJ.RQ + System.TimeSpan.FromDays((double)registration.OQ));
          // The OJ.R bit in the registration flags selects activation state EJ.Q; without it the
          // state is EJ.R.
          bool flag8 = (registration.LQ & OJ.R) != 0u;
          EJ activationState;
          if (flag8)
          {
            activationState = EJ.Q;
          }
          else
          {
            activationState = EJ.R;
          }
          license.ActivationState = activationState;
          license.ActivationName = "";
          license.ActivationEmail = "";
          license.ActivationUserId = 0;
          // UQ must run before PQ is read, because WI relies on it to settle the record before the
          // validity test.
          license.UQ(context);
          bool flag9 = !license.PQ;
          if (flag9)
          {
            return null;
          }
          return license;
        }
      }
      return null;
    }

    /// <summary>
    /// Writes the same license to every path in order; a failure on one path does not stop the
    /// others.
    /// </summary>
    internal static void YI(AJ license, string[] keyPaths)
    {
      for (int i = 0; i < keyPaths.Length; i++)
      {
        ZJ.DI(license, keyPaths[i]);
      }
    }

    internal static void DI(AJ license, string keyPath)
    {
      // Serializing happens outside the try, so an exception from B reaches the caller, while
      // registry errors are ignored.
      byte[] data = license.B();
      try
      {
        // CreateSubKey opens the key or creates it if missing, and an existing "Data" value is
        // overwritten.
        using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath))
        {
          bool flag = registryKey != null;
          if (flag)
          {
            registryKey.SetValue("Data", data);
          }
        }
      }
      catch (System.Exception)
      {
      }
    }

    public byte[] UI()
    {
      return ZJ.PublicKeyBlob;
    }

    /// <summary>
    /// Maps R to 1, P to 0 and Q to 3; any other product id throws ArgumentException.
    /// </summary>
    public int QI(uint productId)
    {
      bool flag = productId == 4532294u;
      int result;
      if (flag)
      {
        result = 1;
      }
      else
      {
        bool flag2 = productId == 4543403u;
        if (flag2)
        {
          result = 0;
        }
        else
        {
          bool flag3 = productId == ZJ.Q;
          if (flag3)
          {
            result = 3;
          }
          else
          {
            throw new System.ArgumentException();
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns a new 12-element array on each call; as an ICollection it is fixed-size, so Add or
    /// Remove throws NotSupportedException.
    /// </summary>
    public System.Collections.Generic.ICollection<uint> RI()
    {
      return new uint[]
      {
        ZJ.Q,
        ZJ.QQ,
        ZJ.CQ,
        ZJ.R,
        ZJ.P,
        ZJ.K,
        ZJ.Z,
        ZJ.N,
        ZJ.C,
        ZJ.W,
        ZJ.D,
        ZJ.S
      };
    }

    /// <summary>
    /// Returns the key's quantity when it is valid for the product, or 0. K needs the edition bit
    /// set and the upgrade bit clear, Z needs both clear, and C needs both set and a quantity above
    /// zero. Product 202820 uses the older scheme with no flag rules. A valid K or Z key can still
    /// return 0.
    /// </summary>
    public int II(uint productId, string name, string key, out string normalizedKey)
    {
      // The normalized key is always set, even when the product is not handled or the key fails.
      normalizedKey = NJ.W(key);
      bool flag = productId == 838973u || productId == 1246393u || productId == 1246420u;
      int result;
      if (flag)
      {
        uint value;
        ZJ.KeyCheck check = ZJ.ValidateKey(name, normalizedKey, out value);
        bool flag2 = check == ZJ.KeyCheck.Valid;
        if (flag2)
        {
          int quantity = (int)(value & QuantityMask);
          bool flag3 = productId == 838973u && (value & EditionFlag) != 0u && (value & UpgradeFlag) == 0u;
          if (flag3)
          {
            result = quantity;
            return result;
          }
          bool flag4 = productId == 1246420u && (value & EditionFlag) == 0u && (value & UpgradeFlag) == 0u;
          if (flag4)
          {
            result = quantity;
            return result;
          }
          bool flag5 = productId == 1246393u && (value & EditionFlag) != 0u && (value & UpgradeFlag) != 0u && quantity > 0;
          if (flag5)
          {
            result = quantity;
            return result;
          }
        }
      }
      else
      {
        bool flag6 = productId == 202820u;
        if (flag6)
        {
          uint legacyValue;
          ZJ.KeyCheck legacyCheck = ZJ.ValidateLegacyKey(name, normalizedKey, out legacyValue);
          bool flag7 = legacyCheck == ZJ.KeyCheck.Valid;
          if (flag7)
          {
            result = (int)(legacyValue & QuantityMask);
            return result;
          }
        }
      }
      result = 0;
      return result;
    }

    /// <summary>
    /// Groups related product ids under one of K, C, Z, N or L. The group on the last test and any
    /// unknown id both return 0.
    /// </summary>
    internal static uint CI(uint productId)
    {
      bool flag = productId == 838973u || productId == 1246683u || productId == 1246695u || productId == 300134115u || productId == 300134117u || productId == 300134119u || productId == 300138645u;
      uint result;
      if (flag)
      {
        result = ZJ.K;
      }
      else
      {
        bool flag2 = productId == 1246393u || productId == 300134123u || productId == 300134124u;
        if (flag2)
        {
          result = ZJ.C;
        }
        else
        {
          bool flag3 = productId == 1246420u || productId == 1246712u || productId == 300134114u || productId == 300134116u || productId == 300134120u;
          if (flag3)
          {
            result = ZJ.Z;
          }
          else
          {
            bool flag4 = productId == 202820u || productId == 202821u || productId == 218134u;
            if (flag4)
            {
              result = ZJ.N;
            }
            else
            {
              bool flag5 = productId == 164752u || productId == 170204u || productId == 170205u;
              if (flag5)
              {
                result = ZJ.L;
              }
              else
              {
                bool flag6 = productId == 300151296u || productId == 300181210u || productId == 300185282u;
                if (flag6)
                {
                  result = 0u;
                }
                else
                {
                  result = 0u;
                }
              }
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Reads digitCount digits starting at start, skipping any dashes before each digit, and
    /// returns the number of characters consumed, or 0 with value 0 when a non-digit or the end
    /// comes first. Example: "12-34" read as 4 digits gives 1234 and returns 5. Dashes after the
    /// last digit are left for the next call. Eight digits always fit in a uint.
    /// </summary>
    private static int ReadDigits(string text, int start, int digitCount, out uint value)
    {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      int i = start;
      int count = 0;
      while (count < digitCount)
      {
        while (i < text.Length && text[i] == '-')
        {
          i++;
        }
        bool flag = i >= text.Length || !char.IsDigit(text[i]);
        if (flag)
        {
          value = 0u;
          return 0;
        }
        stringBuilder.Append(text[i++]);
        count++;
      }
      value = uint.Parse(stringBuilder.ToString());
      return i - start;
    }

    private static ZJ.KeyCheck ParseLegacyKey(string key, out uint prefix, out uint checksum, out uint value)
    {
      // Reads a 4-digit prefix, an 8-digit checksum and an 8-digit masked value; any text after
      // them is ignored.
      prefix = (checksum = (value = 0u));
      int position = 0;
      int length;
      bool flag = (length = ZJ.ReadDigits(key, position, 4, out prefix)) == 0;
      ZJ.KeyCheck result;
      if (flag)
      {
        result = ZJ.KeyCheck.Invalid;
      }
      else
      {
        position += length;
        bool flag2 = (length = ZJ.ReadDigits(key, position, 8, out checksum)) == 0;
        if (flag2)
        {
          result = ZJ.KeyCheck.Invalid;
        }
        else
        {
          position += length;
          bool flag3 = (length = ZJ.ReadDigits(key, position, 8, out value)) == 0;
          if (flag3)
          {
            result = ZJ.KeyCheck.Invalid;
          }
          else
          {
            // Integer arithmetic with truncation: if the XOR gives 2,112,000 and the prefix is
            // 1000, the value is 2112 - 53 = 2059.
            value = (value ^ LegacyValueMask) / prefix - LegacyValueOffset;
            result = ZJ.KeyCheck.Valid;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Matches ParseLegacyKey except for the mask and offset applied to the value.
    /// </summary>
    private static ZJ.KeyCheck ParseKey(string key, out uint prefix, out uint checksum, out uint value)
    {
      prefix = (checksum = (value = 0u));
      int position = 0;
      int length;
      bool flag = (length = ZJ.ReadDigits(key, position, 4, out prefix)) == 0;
      ZJ.KeyCheck result;
      if (flag)
      {
        result = ZJ.KeyCheck.Invalid;
      }
      else
      {
        position += length;
        bool flag2 = (length = ZJ.ReadDigits(key, position, 8, out checksum)) == 0;
        if (flag2)
        {
          result = ZJ.KeyCheck.Invalid;
        }
        else
        {
          position += length;
          bool flag3 = (length = ZJ.ReadDigits(key, position, 8, out value)) == 0;
          if (flag3)
          {
            result = ZJ.KeyCheck.Invalid;
          }
          else
          {
            // Example: an XOR result of 2,112,000 with prefix 1000 gives 2112 - 59 = 2053, which
            // has the edition bit set, the upgrade and disabled bits clear, and a quantity of 5.
            value = (value ^ ValueMask) / prefix - ValueOffset;
            result = ZJ.KeyCheck.Valid;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Rejects keys with the disabled bit. It then checks that a hash of the name and prefix equals
    /// the checksum digits.
    /// </summary>
    private static ZJ.KeyCheck ValidateLegacyKey(string name, string key, out uint value)
    {
      uint checksum;
      uint prefix;
      ZJ.KeyCheck check = ZJ.ParseLegacyKey(key, out prefix, out checksum, out value);
      ZJ.KeyCheck result;
      if (check != ZJ.KeyCheck.Valid)
      {
        result = check;
      }
      else
      {
        bool flag = (value & DisabledFlag) > 0u;
        if (flag)
        {
          result = ZJ.KeyCheck.Invalid;
        }
        else
        {
          // Encoding.Default makes the hashed bytes depend on the runtime's default encoding, so
          // non-ASCII names can hash differently between environments.
          byte[] bytes = System.Text.Encoding.Default.GetBytes(name);
          ulong hash = LegacyHashSeed;
          for (int i = 0; i < MaxHashedChars; i++)
          {
            bool flag2 = i >= bytes.Length;
            if (flag2)
            {
              break;
            }
            // Bytes are treated as unsigned, and byte i is weighted 114 + i, so the first byte
            // counts 114 times.
            hash += (ulong)((long)((uint)bytes[i] * (LegacyCharWeight + (uint)i + 1u)));
          }
          hash *= (ulong)prefix;
          // The % is applied first, then + then &, so the result is ((hash * multiplier) % modulus
          // + offset) & modulus. The multiply wraps at 64 bits, and the final mask keeps the
          // result no larger than the modulus, which has eight digits like the checksum.
          hash = (hash * LegacyHashMultiplier % LegacyHashModulus + LegacyHashOffset & LegacyHashModulus);
          bool flag3 = hash != (ulong)checksum;
          if (flag3)
          {
            result = ZJ.KeyCheck.Invalid;
          }
          else
          {
            result = ZJ.KeyCheck.Valid;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Works like ValidateLegacyKey with the current constants, except that name bytes are read as
    /// signed.
    /// </summary>
    private static ZJ.KeyCheck ValidateKey(string name, string key, out uint value)
    {
      uint checksum;
      uint prefix;
      ZJ.KeyCheck check = ZJ.ParseKey(key, out prefix, out checksum, out value);
      ZJ.KeyCheck result;
      if (check != ZJ.KeyCheck.Valid)
      {
        result = check;
      }
      else
      {
        bool flag = (value & DisabledFlag) > 0u;
        if (flag)
        {
          result = ZJ.KeyCheck.Invalid;
        }
        else
        {
          byte[] bytes = System.Text.Encoding.Default.GetBytes(name);
          ulong hash = HashSeed;
          for (int i = 0; i < MaxHashedChars; i++)
          {
            bool flag2 = i >= bytes.Length;
            if (flag2)
            {
              break;
            }
            // The sbyte cast makes bytes from 128 upward negative; for example 0xE9 becomes -23,
            // and with 64-bit wraparound this subtracts 23 * (138 + i) from the hash.
            hash += (ulong)((sbyte)bytes[i]) * (ulong)(CharWeight + (uint)i + 1u);
          }
          hash *= (ulong)prefix;
          // Same operator order as the legacy check, giving a result no larger than HashModulus.
          hash = (hash * HashMultiplier % HashModulus + HashOffset & HashModulus);
          bool flag3 = hash != (ulong)checksum;
          if (flag3)
          {
            result = ZJ.KeyCheck.Invalid;
          }
          else
          {
            result = ZJ.KeyCheck.Valid;
          }
        }
      }
      return result;
    }
  }
}
