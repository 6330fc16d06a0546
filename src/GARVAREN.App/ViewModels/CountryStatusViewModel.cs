/*
 * Exposes ConnectionStatus as a view model, adding no members of its own.
 */
using GARVAREN.App.Models;

namespace GARVAREN.App.ViewModels
{
    public class CountryStatusViewModel : ConnectionStatus
    {
        public CountryStatusViewModel() : base()
        {
        }
    }
}
