/*
 * Declares a session-creation page view model with a busy flag, an int ProjectId, the created
 * RalvitraSession, a create command and a list of names.
 */
using Ralvitra.Model.Session;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.Generic;

namespace Ralvitra.ViewModels.Sessions
{
    public interface ICreateSessionPageViewModel : IBasePageViewModel
    {
        bool CreatingSession { get; set; }
        int ProjectId { get; set; }
        RalvitraSession CreatedSession { get; set; }
        DelegateCommand CreateNewSessionCommand { get; }
        List<string> NotAllowedSessionNames { get; set; }
    }
}
