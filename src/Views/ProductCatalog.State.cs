/*
 * Declares private state for the ProductCatalog page: a content height, three Guid values, two
 * flags, a cancellation token source and a string, each starting at its initializer or default
 * value.
 */
using FFImageLoading;
using TELVETO.Model;
using TELVETO.ViewModel;
using System;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
        private double lastContentHeight = 0;
        private Guid adsGuid;
        private Guid categoryGuid;
        private Guid productListGuid;

        private bool refreshWhelLoad = true;
        private bool moreAutoLoadProgress = false;

        /// <summary>
        /// Stays null until a CancellationTokenSource is assigned to it.
        /// </summary>
        private CancellationTokenSource alertChangedCtSource;
        private string retrevedShopId;
    }
}
