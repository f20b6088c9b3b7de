/*
 * Checks, registers and activates the product licence by combining local decoding of a
 * registration key with replies from a remote licensing service. Settings are read with
 * GetSettings or LoadSettings, validated by decoding the stored key, changed, and written back
 * through SaveSettings. The last successful service reply is cached in static fields, and
 * SaveSettings can clear them. The first service exception sets isServiceAvailable to false, after
 * which callers either skip the service or throw LicenseServiceException. Activation fetches an
 * activation key from the service and verifies its signature against the registration details and
 * a machine id taken from the C: volume serial.
 */
namespace A {
  using GaltaVan.NetMemProfiler.Licensing;
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Security.Cryptography;
  using System.Text;
  using System.Windows;
  using DevExpress.Xpf.Core;
  using GaltaVan.Collections;
  using GaltaVan.Diagnostics;
  using GaltaVan.Profiler;
  using GaltaVan.Util;
  using GaltaVan.WinInterop.Kernel;
  using GaltaVan.NetMemProfiler.LicensingService;

  // Handles user licensing and activation through the license service.
  internal static class LicenseController
  {
    /// <summary>
    /// Accepted lengths of a key after OF.K. Register and CheckRegistrationKey reject any other
    /// length as UnknownKey before decoding it or calling the service. A short key that cannot be
    /// decoded locally can still be resolved by the service.
    /// </summary>
    internal const int LongKeyLength = 80;

    internal const int ShortKeyLength = 24;

    // The LicensePackInfo data for the current registration.
    private static LicensePackInfo licensePack;

    // The registered users data for the current registration.
    private static UserInfo[] registeredUsers;

    // Check the user licensing with the license service (may be a no-op if it was checked recently)
    //
    // Returns the current licensing settings.
    //
    internal static XF CheckLicensing( bool force )
    {
      XF settings = GetSettings();
      bool changed = false;
      // The service is consulted only when settings.RE, RegistrationExpired or RegistrationRevoked
      // is set. Otherwise only the activation normalisation below runs.
      if ( settings.RE || settings.RegistrationExpired || settings.RegistrationRevoked )
      {
        // When force is false, a non-null cached status skips the call. After one failure,
        // isServiceAvailable stays false and the service is never called here again.
        if ( isServiceAvailable && ( licensingStatus == null || force ) )
        {
          LicenseManagerService service = new LicenseManagerService();
          LicensePackInfo packInfo;
          UserInfo[] users = null;
          LicensingStatus status;
          try
          {
            FullRegistrationKey key = new FullRegistrationKey() { Name = settings.RegistrationName, Key = settings.RegistrationKey };
            status = service.GetLicensePackInfo( key, out packInfo );
            if ( status.ErrorCode == LicensingErrorCode.Success )
              users = packInfo.RegisteredUsers;
          }
          catch ( Exception e )
          {
            // OnServiceFailure with rethrow false only logs and marks the service unavailable, so
            // the settings are returned unchanged and unsaved.
            OnServiceFailure( e, false );
            return settings;
          }
          if ( status.ErrorCode == LicensingErrorCode.Success )
          {
            // Decodes the key returned by the service rather than the stored one, so a key
            // replaced on the server overwrites the local registration. If that key does not
            // decode, nothing changes.
            WF keyInfo = DecodeKey( new FullRegistrationKey() { Name = packInfo.RegistrationName, Key = packInfo.RegistrationKey } );
            if ( keyInfo != null )
            {
              settings.RegistrationName = packInfo.RegistrationName;
              settings.RegistrationKey = packInfo.RegistrationKey;
              settings.Quantity = keyInfo.HE;
              settings.RegFlags = keyInfo.DE;
              settings.LastLicenseServiceUpdate = DateTime.UtcNow;

              // For example, a keyInfo.UE of 365 puts the expiration 365 days after WF.PE.
              DateTime expirationDate = WF.PE + TimeSpan.FromDays( keyInfo.UE );
              // Flags are reset only when the date actually changes, so a suppressed expiry
              // message stays suppressed across checks that return the same date.
              if ( expirationDate != settings.ExpirationDate )
              {
                settings.ExpirationDate = expirationDate;
                settings.SuppressSubscriptionExpiryMessage = false;
                settings.RegistrationExpired = false;
                settings.SubscriptionExpired = false;
                // An expiration before licenseControls.ReleaseDate marks the registration expired.
                // Otherwise, an expiration already in the past marks only the subscription
                // expired.
                if ( (settings.ExpirationDate == null) || (settings.ExpirationDate.Value < licenseControls.ReleaseDate) )
                  settings.RegistrationExpired = true;
                else
                {
                  if ( (settings.ExpirationDate != null) && (settings.ExpirationDate.Value < DateTime.UtcNow) )
                    settings.SubscriptionExpired = true;
                }
              }

              settings.LicenseType = ( PV )packInfo.LicenseType;
              // With activation state CV.P and flag BV.P set, the activated user id must still
              // appear among the service's registered users. A null user list counts as not
              // registered, and activation falls back to CV.S with user id 0.
              if ( settings.ActivationState == CV.P && ( settings.RegFlags & BV.P ) != 0 )
              {
                bool isUserRegistered = false;
                if ( users != null )
                  isUserRegistered = Array.Find( users, user => user.Id.Value == settings.ActivationUserId ) != null;
                if ( !isUserRegistered )
                {
                  settings.ActivationState = CV.S;
                  settings.ActivationUserId = 0;
                }
              }

              // Caching the status here is what lets later unforced calls skip the service.
              changed = true;
              licensePack = packInfo;
              registeredUsers = users;
              licensingStatus = status;
            }
          }
          else if ( status.ErrorCode != LicensingErrorCode.Internal )
          {
            settings.LE();

            licensePack = null;
            registeredUsers = null;
            licensingStatus = null;
            changed = true;
          }
        }
      }

      // Runs even when the service was skipped. When RE or RegistrationExpired holds and BV.P is
      // clear, CV.S becomes CV.P. When neither holds, any state other than CV.S is reset to CV.S.
      // In both cases the activation details are cleared.
      if ( settings.RE || settings.RegistrationExpired )
      {
        if ( ( settings.RegFlags & BV.P ) == 0 && settings.ActivationState == CV.S )
        {
          settings.ActivationState = CV.P;
          settings.ActivationName = "";
          settings.ActivationEmail = "";
          settings.ActivationUserId = 0;
          changed = true;
        }
      }
      else if ( settings.ActivationState != CV.S )
      {
        settings.ActivationState = CV.S;
        settings.ActivationName = "";
        settings.ActivationEmail = "";
        settings.ActivationUserId = 0;
        changed = true;
      }

      // clearServiceData is false so the reply cached above survives the save.
      if ( changed )
        SaveSettings( settings, false );

      return settings;
    }

    /// <summary>
    /// Last successful reply cached by CheckLicensing. It is null before that and after any save
    /// that clears service data.
    /// </summary>
    internal static LicensePackInfo LicensePack
    {
      get
      {
        return licensePack;
      }
    }

    internal static UserInfo[] RegisteredUsers
    {
      get
      {
        // Never returns null; a missing list becomes an empty array.
        return registeredUsers ?? ArrayUtilities<UserInfo>.Empty;
      }
    }

    /// <summary>
    /// Non-null only after a successful CheckLicensing and until it is cleared. While it is
    /// non-null, unforced checks skip the service.
    /// </summary>
    internal static LicensingStatus CurrentStatus
    {
      get
      {
        return licensingStatus;
      }
    }

    /// <summary>
    /// Reports what a key would do, without saving anything. The service is asked when requested
    /// and available, and when the key either decodes locally or has the short length. Otherwise,
    /// or if the call throws, the answer comes from local decoding.
    /// </summary>
    internal static RegistrationKeyInfo CheckRegistrationKey( FullRegistrationKey key, FullRegistrationKey[] upgradeKeys, bool useService )
    {
      string strippedKey = OF.K( key.Key );
      LicensePackInfo packInfo = null;
      if ( strippedKey.Length != LongKeyLength && strippedKey.Length != ShortKeyLength )
        return new RegistrationKeyInfo( RegistrationKeyResult.UnknownKey );

      WF keyInfo = DecodeKey( key );
      if ( ( keyInfo != null || strippedKey.Length == ShortKeyLength ) && useService && isServiceAvailable )
      {
        try
        {
          LicenseManagerService service = new LicenseManagerService();
          LicensingStatus status = service.GetLicensePackInfo( key, out packInfo );
          if ( status.ErrorCode == LicensingErrorCode.Success )
          {
            // The remaining count subtracts licences covered by upgrade keys whose Result is
            // Success. For example, 5 required with matches of 2 and 1 reports 2 still required,
            // and matches with other results add nothing.
            if ( packInfo.RequiredUpdateLicensesCount > 0 )
            {
              int usedLicensesCount = 0;
              MatchedUpgradeKey[] matchedKeys = ArrayUtilities<MatchedUpgradeKey>.Empty;
              if ( upgradeKeys != null && upgradeKeys.Length > 0 )
              {
                LicensingStatus upgradeStatus = service.GetUpgradeInfo( key, upgradeKeys, out matchedKeys );
                // An error from the upgrade query is reported instead of the pack result.
                if ( upgradeStatus.ErrorCode != LicensingErrorCode.Success )
                  return new RegistrationKeyInfo( ToRegistrationKeyResult( upgradeStatus.ErrorCode ) );
                foreach ( MatchedUpgradeKey matchedKey in matchedKeys )
                {
                  if ( matchedKey.Result == MatchedUpgradeKeyResult.Success )
                    usedLicensesCount += matchedKey.UsedLicensesCount;
                }
              }
              return new RegistrationKeyInfo( RegistrationKeyResult.RequiresUpgrade )
              {
                RequiredUpdateLicensesCount = packInfo.RequiredUpdateLicensesCount - usedLicensesCount,
                LicensesCount = packInfo.Quantity,
                UpdateKeys = matchedKeys
              };
            }
            else if ( packInfo.RegistrationName != key.Name )
              return new RegistrationKeyInfo( RegistrationKeyResult.RegistrationNameMismatch );
            else if ( packInfo.IsRevoked )
              return new RegistrationKeyInfo( RegistrationKeyResult.LicenseRevoked );

            return new RegistrationKeyInfo( RegistrationKeyResult.Success )
            {
              LicensesCount = packInfo.Quantity
            };
          }
          else
            return new RegistrationKeyInfo( ToRegistrationKeyResult( status.ErrorCode ) );
        }
        catch ( Exception e )
        {
          // Not rethrown: control falls through to the local decode result, and isServiceAvailable
          // is now false.
          OnServiceFailure( e, false );
        }
      }

      if ( keyInfo != null )
      {
        // Without the service's answer, flag BV.T makes all HE licences count as needing an
        // update. The result is RequiresContinuityUpgrade if the service was requested and
        // RequiresUpgrade if not.
        if ( ( keyInfo.DE & BV.T ) != 0 )
          return new RegistrationKeyInfo( useService ? RegistrationKeyResult.RequiresContinuityUpgrade : RegistrationKeyResult.RequiresUpgrade )
          {
            LicensesCount = keyInfo.HE,
            RequiredUpdateLicensesCount = keyInfo.HE
          };
        else
          return new RegistrationKeyInfo( RegistrationKeyResult.Success )
          {
            LicensesCount = keyInfo.HE
          };
      }

      // A short key that could not be decoded and got no service answer reports ServiceUnavailable
      // instead of UnknownKey. This includes the case where the service call just threw.
      if ( !useService || !isServiceAvailable )
      {
        if ( strippedKey.Length == ShortKeyLength )
        {
          return new RegistrationKeyInfo( RegistrationKeyResult.ServiceUnavailable );
        }
      }

      return new RegistrationKeyInfo( RegistrationKeyResult.UnknownKey );
    }

    private static RegistrationKeyResult ToRegistrationKeyResult( LicensingErrorCode errorCode )
    {
      // Any code not listed, including Internal, maps to Other.
      switch ( errorCode )
      {
        case LicensingErrorCode.InvalidRegistrationKey:
          return RegistrationKeyResult.UnknownKey;

        case LicensingErrorCode.InvalidRegistrationName:
          return RegistrationKeyResult.RegistrationNameMismatch;

        case LicensingErrorCode.Success:
          return RegistrationKeyResult.Success;

        case LicensingErrorCode.Revoked:
          return RegistrationKeyResult.LicenseRevoked;

        default:
          return RegistrationKeyResult.Other;
      }
    }

    /// <summary>
    /// Registers a key and saves the resulting settings, returning the outcome. For a revoked key,
    /// a failed upgrade or a service error, it returns early without saving. A decoded key either
    /// extends the evaluation (flag BV.S) or replaces the registration.
    /// </summary>
    internal static RegistrationKeyResult Register( FullRegistrationKey key, FullRegistrationKey[] upgradeKeys )
    {
      string strippedKey = OF.K( key.Key );
      LicensePackInfo packInfo = null;
      if ( strippedKey.Length != LongKeyLength && strippedKey.Length != ShortKeyLength )
        return RegistrationKeyResult.UnknownKey;

      FullRegistrationKey registrationKey = key;
      XF settings = GetSettings();
      WF keyInfo = DecodeKey( key );
      if ( isServiceAvailable )
      {
        // Keys that decode locally with BV.S set skip the service and go straight to evaluation
        // extension.
        if ( keyInfo == null || ( keyInfo.DE & BV.S ) == 0 )
        {
          try
          {
            LicenseManagerService service = new LicenseManagerService();
            LicensingStatus status = service.GetLicensePackInfo( key, out packInfo );
            if ( status.ErrorCode == LicensingErrorCode.Success )
            {
              if ( packInfo.IsRevoked )
              {
                return RegistrationKeyResult.LicenseRevoked;
              }

              if ( packInfo.RequiredUpdateLicensesCount > 0 )
              {
                bool isUpgraded = false;
                // Upgrade keys are submitted, and the upgrade counts only if the successful
                // matches cover the required count. For example, 3 required with matches of 2 and
                // 2 succeeds. A null match list, or a shortfall, returns RequiresUpgrade. If
                // AddUpgradeInfo fails, its error is returned at the status check below.
                status = service.AddUpgradeInfo( key, upgradeKeys, out MatchedUpgradeKey[] matchedKeys );
                if ( status.ErrorCode == LicensingErrorCode.Success )
                {
                  int usedLicensesCount = 0;
                  if ( matchedKeys != null )
                  {
                    foreach ( MatchedUpgradeKey matchedKey in matchedKeys )
                    {
                      if ( matchedKey.Result == MatchedUpgradeKeyResult.Success )
                        usedLicensesCount += matchedKey.UsedLicensesCount;
                    }
                    isUpgraded = ( usedLicensesCount >= packInfo.RequiredUpdateLicensesCount );
                  }

                  if ( !isUpgraded )
                    return RegistrationKeyResult.RequiresUpgrade;

                  // Fetched again so that the upgraded registration key is the one stored.
                  status = service.GetLicensePackInfo( key, out packInfo );
                }
              }

              if ( status.ErrorCode == LicensingErrorCode.Success )
              {
                // The server's name and key replace the user's input.
                registrationKey = new FullRegistrationKey() { Name = packInfo.RegistrationName, Key = packInfo.RegistrationKey };
                keyInfo = DecodeKey( registrationKey );
              }
            }

            if ( status.ErrorCode != LicensingErrorCode.Success )
            {
              return ToRegistrationKeyResult( status.ErrorCode );
            }
          }
          catch ( Exception e )
          {
            // Registration continues with local decoding of the key as entered.
            OnServiceFailure( e, false );
          }
        }
      }

      if ( keyInfo != null )
      {
        if ( ( keyInfo.DE & BV.T ) != 0 )
          return RegistrationKeyResult.RequiresUpgrade;

        if ( ( keyInfo.DE & BV.S ) != 0 )
        {
          if ( TryExtendEvaluation( settings, keyInfo ) )
          {
            SaveSettings( settings, true );
            return RegistrationKeyResult.EvaluationExtended;
          }
          return RegistrationKeyResult.EvaluationExtensionIgnored;
        }

        // Values of ME other than 3, 1 or 0 leave State as it was.
        switch ( keyInfo.ME )
        {
          case 3:
            settings.State = SV.F;
            break;

          case 1:
            settings.State = SV.T;
            break;

          case 0:
            settings.State = SV.R;
            break;

        }

        settings.RegistrationName = registrationKey.Name;
        settings.RegistrationKey = OF.K( registrationKey.Key );
        settings.Quantity = keyInfo.HE;
        settings.RegFlags = keyInfo.DE;
        // Set only when the service supplied packInfo.
        settings.LastLicenseServiceUpdate = ( packInfo != null ) ? DateTime.UtcNow : ( DateTime? )null;
        settings.ExpirationDate = WF.PE + TimeSpan.FromDays( keyInfo.UE );
        settings.SuppressSubscriptionExpiryMessage = false;
        settings.LicenseType = keyInfo.YE;

        // With BV.P set, activation starts at CV.S; without it, activation goes straight to CV.P.
        if ( ( keyInfo.DE & BV.P ) != 0 )
          settings.ActivationState = CV.S;
        else
          settings.ActivationState = CV.P;

        settings.ActivationName = "";
        settings.ActivationEmail = "";
        settings.ActivationUserId = 0;
        settings.CE( licenseControls );

        // Clearing service data drops any reply cached for the previous key, so the next
        // CheckLicensing queries the service again.
        SaveSettings( settings, true );

        return RegistrationKeyResult.Success;
      }


      if ( !isServiceAvailable && strippedKey.Length == ShortKeyLength )
        return RegistrationKeyResult.ServiceUnavailable;

      return RegistrationKeyResult.UnknownKey;
    }

    /// <summary>
    /// Applies an evaluation-extension key only if it lengthens the evaluation. Under KE with the
    /// default evaluation type, the whole days to expiry must exceed UsageDaysLeft: 10.7 days
    /// floors to 10, which is rejected when 10 days are left. Otherwise the new date must be later
    /// than the stored one. Without KE, state SV.F blocks the extension and any other state becomes
    /// SV.K. The caller saves the settings.
    /// </summary>
    private static bool TryExtendEvaluation( XF settings, WF keyInfo )
    {
      DateTime expirationDate = WF.PE + TimeSpan.FromDays( keyInfo.UE );
      if ( expirationDate <= DateTime.UtcNow )
        return false;

      SV state = SV.K;
      if ( settings.KE )
      {
        state = settings.State;
        if ( settings.EvaluationType == default( NV ) )
        {
          if ( Math.Floor( ( expirationDate - DateTime.UtcNow ).TotalDays ) <= settings.UsageDaysLeft )
          {
            return false;
          }
        }
        else
        {
          if ( settings.EvaluationExpirationDate != null && settings.EvaluationExpirationDate.Value >= expirationDate )
            return false;
        }
      }
      else if ( settings.State == SV.F )
      {
        return false;
      }

      settings.State = state;
      settings.EvaluationType = NV.P;
      settings.EvaluationExpirationDate = expirationDate;
      settings.RegistrationName = "";
      settings.RegistrationKey = "";
      settings.ActivationState = CV.S;
      settings.ActivationName = "";
      settings.ActivationEmail = "";
      settings.ActivationUserId = 0;

      return true;
    }

    /// <summary>
    /// Imports a DSA public key from a CSP blob and checks the signature over the data. A malformed
    /// blob or signature raises CryptographicException, which is returned as false.
    /// </summary>
    private static bool VerifySignature( byte[] data, byte[] signature, byte[] publicKey )
    {
      try
      {
        using ( DSACryptoServiceProvider dsa = new DSACryptoServiceProvider() )
        {
          dsa.ImportCspBlob( publicKey );

          return dsa.VerifyData( data, signature );
        }
      }
      catch ( CryptographicException )
      {
        return false;
      }
    }

    /// <summary>
    /// Returns null without contacting the service when the key does not decode locally. It throws
    /// LicenseServiceException when the service is unavailable or the call fails, and GF when the
    /// service returns an error.
    /// </summary>
    internal static LicensePackInfo GetLicensePackInfo( FullRegistrationKey key )
    {
      if ( DecodeKey( key ) == null )
        return null;

      EnsureServiceAvailable();
      LicensePackInfo packInfo = null;
      LicensingStatus status = null;
      try
      {
        LicenseManagerService service = new LicenseManagerService();
        status = service.GetLicensePackInfo( key, out packInfo );
      }
      catch ( Exception e )
      {
        OnServiceFailure( e );
      }
      ThrowOnError( status );

      return packInfo;
    }

    /// <summary>
    /// A null key gives null; otherwise returns FF.TC's result, which callers treat as undecodable
    /// when it is null.
    /// </summary>
    private static WF DecodeKey( FullRegistrationKey key )
    {
      if ( key != null )
        return FF.TC( key.Name, key.Key );

      return null;
    }

    private static void ThrowOnError( LicensingStatus status )
    {
      // A null status is ignored.
      if ( status != null && status.ErrorCode != LicensingErrorCode.Success )
        throw new GF( status.ErrorCode, status.Message );
    }

    private static void EnsureServiceAvailable()
    {
      if ( !isServiceAvailable )
        throw new LicenseServiceException( "License server not available" );
    }

    private static void OnServiceFailure( Exception exception )
    {
      OnServiceFailure( exception, true );
    }

    // Notifies that there is an issue with accessing the license service, to avoid retrying operation.
    private static void OnServiceFailure( Exception exception, bool rethrow )
    {
      isServiceAvailable = false;
      Log.Warn( "Failed to access license service", exception );

      if ( rethrow )
        throw new LicenseServiceException( "License server not available", exception );
    }

    internal static bool IsServiceAvailable
    {
      get
      {
        return isServiceAvailable;
      }
    }

    /// <summary>
    /// The machine id is computed once and used both in the service request and in the signature
    /// check. The result is false if the returned activation does not verify locally.
    /// </summary>
    internal static bool AddAndActivateUser( string registrationName, string registrationKey, string activationName, string activationEmail )
    {
      EnsureServiceAvailable();
      int machineId = GetMachineId();
      LicensingStatus status = null;
      ActivationKey activationKey = null;
      try
      {
        LicenseManagerService service = new LicenseManagerService();
        FullRegistrationKey key = new FullRegistrationKey() { Name = registrationName, Key = registrationKey };
        status = service.AddAndActivateUser( key, activationName, activationEmail, machineId, out activationKey );
      }
      catch ( Exception e )
      {
        OnServiceFailure( e );
      }
      ThrowOnError( status );

      return ApplyActivation( registrationName, registrationKey, activationName, activationEmail, machineId, activationKey );
    }

    internal static bool ActivateUser( string registrationName, string registrationKey, UserId userId, string activationName, string activationEmail )
    {
      EnsureServiceAvailable();
      int machineId = GetMachineId();
      LicensingStatus status = null;
      ActivationKey activationKey = null;
      try
      {
        LicenseManagerService service = new LicenseManagerService();
        status = service.ActivateUser( new FullRegistrationKey() { Name = registrationName, Key = registrationKey }, userId, machineId, out activationKey );
      }
      catch ( Exception e )
      {
        OnServiceFailure( e );
      }
      ThrowOnError( status );

      return ApplyActivation( registrationName, registrationKey, activationName, activationEmail, machineId, activationKey );
    }

    /// <summary>
    /// Does nothing and returns false unless settings.RE holds and the registration key decodes.
    /// The activation is verified against the machine id, and, if the licence lacks flag BV.L,
    /// again with machine id 0. Any exception while parsing or verifying, such as a null
    /// activationKey, counts as invalid. On success, activation.F becomes the user id, and the
    /// settings are saved while the service cache is kept.
    /// </summary>
    private static bool ApplyActivation( string registrationName, string registrationKey, string activationName, string activationEmail, int machineId, ActivationKey activationKey )
    {
      XF settings = GetSettings();
      if ( settings.RE )
      {
        WF keyInfo = DecodeKey( new FullRegistrationKey() { Key = registrationKey, Name = registrationName } );
        if ( keyInfo == null )
          return false;

        bool isMachineBound = ( settings.RegFlags & BV.L ) != 0;
        byte[] signature, activationData;
        UF activation = null;
        bool isValid = false;
        try
        {
          UF.K( YF.Z( activationKey.Value ), out signature, out activationData );
          activation = new UF( activationName, activationEmail, keyInfo.JE, machineId, activationData );
          isValid = activation.V( signature, LicenseController.Licenser.SC() );

          if ( !isValid && !isMachineBound )
          {
            activation = new UF( activationName, activationEmail, keyInfo.JE, 0, activationData );
            isValid = activation.V( signature, LicenseController.Licenser.SC() );
          }
        }
        catch ( Exception )
        {
        }
        if ( isValid )
        {
          settings.ActivationUserId = activation.F;
          settings.ActivationName = activationName;
          settings.ActivationEmail = activationEmail;
          settings.ActivationState = CV.P;
          SaveSettings( settings, false );

          return true;
        }
      }
      return false;
    }

    internal static bool ApplyActivation( string registrationName, string registrationKey, string activationName, string activationEmail, ActivationKey activationKey )
    {
      // Uses the current machine id.
      return ApplyActivation( registrationName, registrationKey, activationName, activationEmail, GetMachineId(), activationKey );
    }

    /// <summary>
    /// The id is the CRC32 of the C:\ volume serial number's bytes. If GetVolumeInformation fails,
    /// the CRC of four zero bytes is used, so every such machine gets the same id. 261 characters
    /// is the capacity given for the name buffers.
    /// </summary>
    internal static int GetMachineId()
    {
      byte[] serialBytes;

      StringBuilder volumeName = new StringBuilder( 261 );
      StringBuilder fileSystemName = new StringBuilder( 261 );
      if ( UnsafeNativeMethods.GetVolumeInformation( "C:\\", volumeName, volumeName.Capacity, out int serialNumber, out int maxComponentLength, out int fileSystemFlags, fileSystemName, fileSystemName.Capacity ) )
      {
        serialBytes = BitConverter.GetBytes( serialNumber );
      }
      else
      {
        serialBytes = BitConverter.GetBytes( 0 );
      }

      using ( Crc32 crc = new Crc32() )
      {
        return BitConverter.ToInt32( crc.ComputeHash( serialBytes ), 0 );
      }
    }

    internal static LicensePackInfo AddExtensionKey( string registrationName, string registrationKey, string extensionKey, bool matchLicense )
    {
      EnsureServiceAvailable();
      LicensingStatus status = null;
      LicensePackInfo packInfo = null;
      try
      {
        LicenseManagerService service = new LicenseManagerService();
        // matchLicense selects the service method that checks the extension against the licence.
        if ( matchLicense )
          status = service.AddExtensionKeyWithLicenseMatch( new FullRegistrationKey() { Name = registrationName, Key = registrationKey }, extensionKey, out packInfo );
        else
          status = service.AddExtensionKey( new FullRegistrationKey() { Name = registrationName, Key = registrationKey }, extensionKey, out packInfo );
      }
      catch ( Exception e )
      {
        OnServiceFailure( e );
      }
      ThrowOnError( status );

      return packInfo;
    }

    /// <summary>
    /// Reads user settings and machine settings. If no user settings exist, it uses the machine
    /// settings or new defaults. Otherwise it validates the registration and applies CE. When
    /// unregistered, it switches to the machine settings if their State is SV.T or the user's State
    /// is not SV.K. Any change is saved with the service cache cleared.
    /// </summary>
    internal static XF LoadSettings()
    {
      XF settings = FF.RC( licenseControls, HF.I, false );
      XF machineSettings = FF.FC( licenseControls, HF.M );
      if ( settings == null )
      {
        if ( machineSettings != null )
          settings = machineSettings;
        else
          settings = new XF( licenseControls );

        SaveSettings( settings, true );
      }
      else
      {
        ValidateRegistration( settings );
        bool changed = settings.CE( licenseControls );

        if ( ( !settings.RE ) && ( machineSettings != null ) )
        {
          if ( machineSettings.State == SV.T || settings.State != SV.K )
          {
            settings = machineSettings;
            changed = true;
          }
        }

        if ( changed )
          SaveSettings( settings, true );
      }
      return settings;
    }

    internal static XF GetSettings()
    {
      // The registration is validated on every read, so an undecodable stored key is cleared and
      // saved here.
      XF settings = FF.RC( licenseControls, HF.I, true );
      ValidateRegistration( settings );
      return settings;
    }

    private static void ValidateRegistration( XF settings )
    {
      if ( settings.RE )
      {
        WF keyInfo = DecodeKey( new FullRegistrationKey() { Name = settings.RegistrationName, Key = settings.RegistrationKey } );
        if ( keyInfo == null )
        {
          // PE clears the registration, which is then saved with the cache cleared.
          settings.PE( licenseControls );
          SaveSettings( settings, true );
        }
      }
    }

    // Write the user settings.
    private static void SaveSettings( XF settings, bool clearServiceData )
    {
      // Written to HF.Z regardless of which location the settings were read from.
      FF.VC( settings, HF.Z );

      // Clearing the cache makes the next CheckLicensing query the service even without force.
      if ( clearServiceData )
      {
        licensePack = null;
        registeredUsers = null;
        licensingStatus = null;
      }
    }

    internal static void ResetSettings()
    {
      XF settings = GetSettings();
      settings.NE( licenseControls );
      SaveSettings( settings, true );
    }

    internal static void SetEvaluationEdition( ProfilerEdition edition )
    {
      XF settings = GetSettings();
      // Only when KE holds; an unlisted edition leaves State unchanged but still saves.
      if ( settings.KE )
      {
        if ( edition == ProfilerEdition.Trial )
          settings.State = SV.K;
        else if ( edition == ProfilerEdition.Industrial )
          settings.State = SV.S;
        else if ( edition == ProfilerEdition.Guild )
          settings.State = SV.P;

        SaveSettings( settings, false );
      }
    }

    internal static void ClearRegistration()
    {
      XF settings = GetSettings();
      if ( settings.RE )
      {
        settings.PE( licenseControls );
        SaveSettings( settings, false );
      }
    }

    internal static void SuppressSubscriptionExpiryMessage()
    {
      XF settings = GetSettings();
      if ( settings.RE )
      {
        // Suppression is recorded only while the subscription is expired. CheckLicensing resets it
        // when the expiration date changes.
        if ( settings.SubscriptionExpired )
        {
          settings.SuppressSubscriptionExpiryMessage = true;
          SaveSettings( settings, false );
        }
      }
    }

    private static readonly ILogger Log = LoggerManager.GetLogger( "A.AF" );

    /// <summary>
    /// Shared instance whose SC() result is passed to activation signature checks.
    /// </summary>
    internal static readonly FF Licenser = new FF();

    private static LicensingStatus licensingStatus;

    /// <summary>
    /// Starts true and is set to false only by OnServiceFailure.
    /// </summary>
    private static bool isServiceAvailable = true;

    private static readonly JF licenseControls = HF.Q;
  }
}
