/*
 * Binds a single UITextPopFactory in the container, built from the popup prefab, the menu root and
 * a count of five.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;

public class TextPopupFactoryInstaller : MonoInstaller
{
  [SerializeField] private TextPopup _textPopupPrefab = null;
  [SerializeField] private Transform _menuRoot = null;

  public override void InstallBindings(IContainer container)
  {
    // This count is passed as the factory's third argument, after the prefab and the root
    // transform.
    var defaultPoulationCount = 5;
    container.Bind<UITextPopFactory>().AsSingle<UITextPopFactory>().WithArguments(_textPopupPrefab, _menuRoot, defaultPoulationCount);
  }
}
