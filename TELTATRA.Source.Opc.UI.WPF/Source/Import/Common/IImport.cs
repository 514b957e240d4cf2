/*
 * Contract for an import wizard: its list of steps, the views shown while importing and when
 * finished, its busy state and message, and the action that navigates to its view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import.Common;

public interface IImport
{
    bool DisplayInitialWizardMessage { get; }
    Task Import();
    Action NavigateToViewAction { get; }
    string SubscriptionsMessage { get; }
    List<IImportStep> Steps { get; }
    UserControl ImportingView { get; }
    UserControl ImportFinishedView { get; }
    bool IsBusy { get; }
    string BusyMessage { get; }
}
