using System;
using System.Collections.Generic;
using System.Threading;
using GaltaVan.Licensing;
using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.NetMemProfiler.Licensing.ViewModels;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Licensing
{
    /// <summary>
    /// The licence screens with no registration (the licence client refuses): the evaluation
    /// screen offers only key entry, and the key screen accepts no key.
    /// </summary>
    public class LicenceScreenTests
    {
        /// <summary>
        /// Runs each operation to completion, ignoring the timeout, so commands finish before the
        /// asserts.
        /// </summary>
        private sealed class Waiter : IAsyncOpWaiter
        {
            public void WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, TimeSpan timeOut, ManualResetEvent continueEvent)
            {
                foreach (AsyncOp op in operations)
                    op.Wait();
            }

            /// <summary>
            /// Errors are dropped here; the test reads RegKeyError instead.
            /// </summary>
            public void ShowOperationError(Exception error)
            {
            }
        }

        private sealed class Helper : LicensingHelper
        {
            /// <summary>
            /// Always asks for the state with true, whatever noTrial is.
            /// </summary>
            internal override LicensingState RefreshRegState(bool noTrial) => NetMemLicensing.GetRegState(true);
        }

        [Fact]
        public void EvaluationScreen_ExpiredEvaluation_OffersOnlyKeyEntry()
        {
            EvaluationViewModel vm = EvaluationViewModel.Create();

            Assert.False(vm.EnableEvaluation);
            Assert.Equal(EvaluationSelection.EnterRegistrationKey, vm.Selection);
            Assert.Equal("Next >", vm.FinishLabel);
        }

        [Fact]
        public void RegKeyScreen_EnteredKey_IsRefusedAndDialogStaysOpen()
        {
            RegKeyViewModel vm = RegKeyViewModel.Create();
            // The presenter is created only for its effect on the view model; the test keeps no
            // reference to it.
            new RegKeyPresenter(vm, new Waiter());

            vm.RegName = "A User";
            vm.RegKey = "abcdefgh-abcdefgh-abcdefgh";
            // Even a filled-in name and key leave Next disabled when no registration is possible.
            Assert.False(vm.EnableNext);

            vm.NextCommand.Execute(null);

            // NotEqual(true) accepts both null and false, and either means the dialog stays open.
            Assert.NotEqual(true, vm.DialogResult);
            Assert.False(vm.EnableNext);
            Assert.StartsWith("The registration name or key is not valid.", vm.RegKeyError);
        }

        [Fact]
        public void RenewScreen_NoRegistration_OffersNoEvaluationOrExtension()
        {
            RenewLicenseViewModel vm = RenewLicenseViewModel.Create();
            new RenewLicensePresenter(vm, new Waiter(), new Helper());

            Assert.False(vm.EnableEvaluation);
            Assert.False(vm.EnableEnterExtension);
        }
    }
}
