using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Threading;
using Markers.Communication;
using Markers.Model;
using Markers.ViewModel;
using Markers.ViewModel.Infrastructure.Resources;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// The login dialog's view model signing in paid accounts of the tests' own accounts file against the server
    /// stand-in; the tests' account is signed in again afterwards.
    /// </summary>
    [Collection("Login")]
    public class LoginTests : IDisposable
    {
        readonly ServerFixture f = ServerFixture.Instance;

        public void Dispose() => SignIn(null, ServerFixture.User, ServerFixture.Password);

        /// <summary>
        /// LoginViewModel's constructor cannot run under Mono: it asks MarkersViewModel.IsInDesignMode, which calls
        /// PresentationFramework's DesignerProperties. The view model is made without it and given what that
        /// constructor gives it outside the designer: the user, the empty form, the reconnect timer, the status handler.
        /// </summary>
        static LoginViewModel NewLoginViewModel()
        {
            var vm = (LoginViewModel)FormatterServices.GetUninitializedObject(typeof(LoginViewModel));
            foreach (var field in new (string, object)[] { ("user", User.Instance), ("accountName", ""), ("password", ""), ("reConnectWorker", new DispatcherTimer()) })
                typeof(LoginViewModel).GetField(field.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, field.Item2);
            User.Instance.StatusChanged += (EventHandler<EventArgs>)Delegate.CreateDelegate(typeof(EventHandler<EventArgs>), vm, "StatusChanged");
            return vm;
        }

        /// <summary>Signs out, then in through the view model (when given) or the user, and waits until signed in.</summary>
        void SignIn(LoginViewModel vm, string user, string password)
        {
            if (f.Get(() => User.Instance.IsAuthorized))
                f.Wait<EventArgs>(h => User.Instance.StatusChanged += h, h => User.Instance.StatusChanged -= h, () => User.Instance.Logout(), e => !User.Instance.IsAuthorized);
            f.Wait<EventArgs>(h => User.Instance.StatusChanged += h, h => User.Instance.StatusChanged -= h, () =>
            {
                if (vm == null)
                {
                    User.Instance.UserName = user;
                    User.Instance.Password = password;
                    User.Instance.Login(0);
                    return;
                }
                vm.AccountName = user;
                vm.Password = password;
                vm.Proceed();
            }, e => User.Instance.IsAuthorized);
        }

        /// <summary>Signs in through a new view model as a paid account of the accounts file whose subscription ends in the given days.</summary>
        LoginViewModel SignInEndingIn(int days)
        {
            string user = "elofizeto" + days;
            DateTime end = f.Get(() => CommunicationManager.Instance.ServerDate ?? DateTime.Today).Date.AddDays(days);
            File.AppendAllText(Path.Combine(f.DataFolder, "accounts.txt"), $"{user};jelszo{days};no;{end:yyyy-MM-dd}\n");
            var vm = f.Get(NewLoginViewModel);
            SignIn(vm, user, "jelszo" + days);
            Assert.Equal(days, User.Instance.SubscriptionEndsIn);
            return vm;
        }

        [Fact]
        public void APaidAccountEndingWithinTenDaysKeepsTheDialogOpenWithTheWarningOneEndingLaterClosesIt()
        {
            var ending = SignInEndingIn(10);
            Assert.Null(ending.IsLoggedIn);
            Assert.True(ending.IsSubscriptionEnds);
            Assert.Equal(string.Format(UIMessages.SubscriptionEndWarning, 10), ending.Error);

            var later = SignInEndingIn(11);
            Assert.True(later.IsLoggedIn);
            Assert.False(later.IsSubscriptionEnds);
            Assert.False(later.HasError);
        }
    }
}
