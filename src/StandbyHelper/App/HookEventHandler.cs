/*
 * Event handler delegate taking a sender and plain event arguments.
 */
using System;

namespace zaltania.StandbyHelper.App
{
    public delegate void HookEventHandler(object sender, EventArgs e);
}
