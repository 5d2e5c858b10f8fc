/*
 * Signal with three payload values: the bundle, a list of its items, and the CurrencyType.
 */
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.WebServices.Data;
using Source.Core.WebServices.Data;
using System.Collections.Generic;

namespace Source.Core.Purchasing
{
    public class PurchasedWithGameCurrencySignal : Signal<StoreBundleData, List<StoreBundleItemData>, CurrencyType> { }
}
