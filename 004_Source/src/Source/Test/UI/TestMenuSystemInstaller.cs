/*
 * Registers the test menu scene's services in the dependency-injection container. It binds the
 * camera, the scene roots, sprite atlases wrapped in their atlas types, prefab-based factories for
 * weapon cards and mod entries, the armory context, signals and the test menu system. The
 * serialized menu prefabs are instantiated into a new list, which is bound as the List<MenuView>
 * the menu system receives. Null slots keep their place, so positions match the serialized list.
 * The menu system is marked NonLazy so it is built without anyone requesting it.
 */
using SYBEVAN.DependencyInjection.Installers;
using System.Collections.Generic;
using Source.Game.Atlases;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace Source.Test.UI
{
    public sealed class TestMenuSystemInstaller : MonoInstaller
    {
        [Header("Scene References")]
        [SerializeField] Transform _2dRoot;
        [SerializeField] Transform _3dRoot;
        [SerializeField] Transform _menusRoot;
        [SerializeField] Camera _menuCamera;
        [SerializeField] Button _chatButton;
        [SerializeField] GameObject _backButton;
        [SerializeField] CurrencyView _currencyView;

        [Header("Sprite Atlases")]
        [SerializeField] SpriteAtlas _badgeAtlas;
        [SerializeField] SpriteAtlas _rankAtlas;
        [SerializeField] SpriteAtlas _gameplayAtlas;
        [SerializeField] SpriteAtlas _gameThumbAtlas;
        [SerializeField] SpriteAtlas _directivesAtlas;
        [SerializeField] SpriteAtlas _medalsAtlas;
        
        [Header("Weapon Card Factory")]
        [SerializeField] WeaponCard _weaponCardPrefab;

        [Header("Mod Entry Factory")]
        [SerializeField] ModEntry _modEntryPrefab;
        [SerializeField] int _modEntryFactorySize;

        [Header("Menu Screen")]
        [SerializeField]
        List<MenuView> _menus;

        public override void InstallBindings(SYBEVAN.DependencyInjection.Containers.IContainer container)
        {
            container.Bind<CurrencyView>().AsSingle(_currencyView);
            container.BindSelf<MenuChangedSignal>();
            container.BindSelf<BountyAwardSignal>();

            // UIRootController gets the 2D, menus and 3D roots and the menu camera as explicit
            // arguments.
            container.Bind<UIRootController>()
                .AsSingle()
                .WithArguments(_2dRoot, _menusRoot, _3dRoot, _menuCamera);

            container.Bind<Camera>().AsSingle(_menuCamera);
            // Each atlas asset is bound through its wrapper type, behind an interface where
            // consumers ask for one.
            container.Bind<IRankAtlas>().AsSingle<RankAtlas>().WithArguments(_rankAtlas);
            container.Bind<IGameModeSpriteAtlas>().AsSingle<GameModeSpriteAtlas>().WithArguments(_gameplayAtlas);
            container.Bind<MapThumbAtlas>().AsSingle().WithArguments(_gameThumbAtlas);
            container.Bind<IBadgeAtlas>().AsSingle<BadgeAtlas>().WithArguments(_badgeAtlas);
            container.Bind<DirectivesAtlas>().AsSingle().WithArguments(_directivesAtlas);
            container.Bind<MedalsAtlas>().AsSingle().WithArguments(_medalsAtlas);
            
            // The weapon card factory gets a fixed 10, while the mod entry factory takes its count
            // from the inspector.
            var weaponCardFactory = new WeaponCardFactory(_weaponCardPrefab, 10);
            container.Bind<WeaponCardFactory>().AsSingle(weaponCardFactory);

            var modEntryFactory = new ModEntryFactory(_modEntryPrefab, _modEntryFactorySize);
            container.Bind<ModEntryFactory>().AsSingle(modEntryFactory);

            container.Bind<ArmoryContext>().AsSingle();
            
            // Instantiating copies gives the scene its own menu instances and leaves the prefabs
            // in _menus untouched.
            int menuCount = _menus.Count;
            var menus = new List<MenuView>(menuCount);
            for (int i = 0; i < menuCount; i++)
            {
                if (_menus[i] != null)
                {
                    MenuView screen = Instantiate(_menus[i]);
                    menus.Add(screen);
                }
                else
                {
                    // A null slot keeps the list the same length as the serialized one;
                    // TestMenuSystem skips nulls.
                    menus.Add(null);
                }
            }
            // The chat and back button references go in as extra arguments; the menu list and
            // navigation signal it needs are bound just below in the same install.
            container.Bind<TestMenuSystem>().AsSingle().WithArguments(_chatButton, _backButton).NonLazy();
            
            container.Bind<List<MenuView>>().AsSingle(menus);
            container.BindSelf<NavigationToggleSignal>();
        }
    }
}
