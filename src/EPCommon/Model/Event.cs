/*
 * Declares two InfoEventArgs callback signatures, one that also passes a sender and one that does
 * not.
 */
using EPInterface.Data;
using System;

namespace EPCommon.Model
{
    public delegate void EventHandler(object sender, InfoEventArgs e);

    public delegate void OnNotify(InfoEventArgs e);
}
