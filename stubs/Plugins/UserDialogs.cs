// Stand-in for the Acr.UserDialogs package (no registry here serves it). Alerts, confirms and action
// sheets go through the app's current page (DisplayAlert, DisplayActionSheet), so the host shows and
// answers them like the page's own; toasts and loading messages are printed as text.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public interface IProgressDialog : IDisposable { }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        void HideLoading();
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new PageDialogs();
    }

    class PageDialogs : IUserDialogs
    {
        /// <summary>The page on top: the last modal page, else the navigation and tab pages' current page.</summary>
        static Page CurrentPage()
        {
            var page = Application.Current.MainPage;
            var modal = page.Navigation.ModalStack.LastOrDefault();
            page = modal ?? page;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            _ = AlertAsync(message, title, okText);
            // Disposing the result does nothing here, whereas in Acr.UserDialogs it dismisses the
            // alert.
            return new Shown(null);
        }

        /// <summary>
        /// Here and in the next two methods cancelToken is ignored; in Acr.UserDialogs cancelling
        /// it closes the dialog.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            CurrentPage().DisplayAlert(title, message, okText ?? "OK");

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            CurrentPage().DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel");

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons) =>
            CurrentPage().DisplayActionSheet(title, cancel, destructive, buttons);

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            // show, onCancel, cancelText and maskType are ignored, so the message prints even when
            // show is false, which in Acr.UserDialogs leaves the dialog hidden.
            Console.WriteLine("[loading] " + title);
            return new Shown("[loading done] " + title);
        }

        public void HideLoading() => Console.WriteLine("[loading hidden]");

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Console.WriteLine("[toast] " + title);
            return new Shown(null);
        }

        class Shown : IProgressDialog
        {
            readonly string hidden;

            public Shown(string hidden) => this.hidden = hidden;

            public void Dispose()
            {
                if (hidden != null)
                    Console.WriteLine(hidden);
            }
        }
    }
}
