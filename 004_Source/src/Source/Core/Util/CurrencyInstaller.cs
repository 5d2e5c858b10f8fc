/*
 * Binds the Currencies asset assigned in the inspector into the injection container as a single
 * instance, so every component that asks for Currencies by type receives this same asset.
 */
using Source.Core.Util;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;

using UnityEngine;

namespace Source.Core.Util
{

    public sealed class CurrencyInstaller : MonoInstaller
    {
        #region Serialized to inspector

        [SerializeField] private Currencies _currencies;

        #endregion // Serialized to inspector


        public override void InstallBindings(IContainer container)
        {
            container.Bind<Currencies>().AsSingle(_currencies);
        }

    }

}
