/*
 * A model that can give a read-only snapshot of itself (a Wallet gives a WalletView of its currency
 * and amount), so that callers can show its state without changing it.
 */
namespace AlreNor.Services.DevTools
{
    public interface IViewable<T>
    {
        /// <summary>
        /// A snapshot of the current state.
        /// </summary>
        T GetView();
    }
}
