/*
 * Marks a static method as a chat command, giving its names, whether it needs admin rights, and
 * its help line.
 */
using System;

public class GameCommandAttribute : Attribute
{
    public string[] names;
    public bool admin;
    public string help;

    public GameCommandAttribute(string[] commandNames, bool isForAdmins, string commandHelp)
    {
        names = commandNames;
        admin = isForAdmins;
        help = commandHelp;
    }
}
