/*
 * Lists four values, NoGrounds, Skip, RequestTrial and Purchase, numbered from zero by default.
 */
using InstallHelpers;
using WPFControls.Dialogs;
using Shared.Extensions;
using Addin.Common.Configuration;
using Shared;
using System.Windows;
using Addin.Common.Core;

namespace Addin.Common.Managers
{
	public enum CueAction
	{
		NoGrounds,
		Skip,
		RequestTrial,
		Purchase
	}
}
