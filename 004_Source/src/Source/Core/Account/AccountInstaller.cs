using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Core.Account
{
    public class AccountInstaller : MonoInstaller
    {
        #region Public Methods
        public override void InstallBindings(IContainer container)
        {
            // One shared AccountService for the container, so login state and pending callbacks
            // are held in a single place.
            container
                .Bind<AccountService>()
                .AsSingle<AccountService>();

            // The options of the MIDATOR login menus, shared by every menu of that flow.
            container.Bind<Source.Game.UI.Login.SBIDContext>().AsSingle<Source.Game.UI.Login.SBIDContext>();
        }
        #endregion
    }
}
