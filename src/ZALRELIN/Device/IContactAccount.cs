/*
 * Declares a contact account with its name, type, an integer Sync value, and whether it accepts
 * new groups or contacts.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IContactAccount
    {
        string Name { get; }
        string Type { get; }
        int Sync { get; }
        bool CanAddGroupOrContact { get; set; }
    }
}
