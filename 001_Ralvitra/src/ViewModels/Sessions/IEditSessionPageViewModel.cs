/*
 * Declares a session-editing page view model with two busy flags, the edited RalvitraSession, save
 * and delete commands, and a list of names.
 */
using Ralvitra.Model.Session;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.Generic;

namespace Ralvitra.ViewModels.Sessions
{
    public interface IEditSessionPageViewModel : IBasePageViewModel
    {
        bool DeletingSesion { get; set; }
        bool ChangingSession { get; set; }
        RalvitraSession Session { get; set; }
        DelegateCommand SaveSessionCommand { get; }
        DelegateCommand DeleteSessionCommand { get; }
        /// <summary>
        /// A plain List&lt;string&gt; raises no change notifications if it is changed in place.
        /// </summary>
        List<string> NotAllowedSessionNames { get; set; }
    }
}
