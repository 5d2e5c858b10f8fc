/*
 * Binds the CustomColors asset assigned in the inspector into the injection container as a single
 * instance, so every component that asks for CustomColors by type receives this same asset.
 */
using Source.Core.Util;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;

using UnityEngine;

namespace Source.Core.Util
{

    public sealed class CustomColorInstaller : MonoInstaller
    {
        #region Serialized to inspector

        [SerializeField] private CustomColors _customColors;

        #endregion // Serialized to inspector


        public override void InstallBindings(IContainer container)
        {
            container.Bind<CustomColors>().AsSingle(_customColors);
        }

    }

}
