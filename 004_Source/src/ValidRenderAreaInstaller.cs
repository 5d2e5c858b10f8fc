/*
 * Binds one ValidRenderArea, created right away rather than on first request, with the scene's
 * rect and mask passed as constructor arguments.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;
using UnityEngine.UI;

public class ValidRenderAreaInstaller : MonoInstaller
{
    [SerializeField] private RectTransform _validRenderArea;
    [SerializeField] private RectMask2D _mask2D;

    public override void InstallBindings(IContainer container)
    {
        container.Bind<ValidRenderArea>().AsSingle<ValidRenderArea>().WithArguments(_validRenderArea, _mask2D).NonLazy();
    }
}
