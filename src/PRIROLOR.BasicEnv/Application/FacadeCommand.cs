/*
 * Passes command execution requests to a CommandsList by tag, and lists the tags of all its
 * commands.
 */
using System.Collections;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
  internal class FacadeCommand
  {
    internal FacadeCommand(CommandsList commands)
    {
      this.commands = commands;
    }

    internal void Execute(string tag)
    {
      commands[tag].Execute();
    }

    internal void Execute(string tag, string param)
    {
      commands[tag].Execute(param);
    }

    internal string[] Commands
    {
      get
      {
        string[] names = new string[commands.Count];
        int i = 0;
        // Tags are read from the stored Command objects, in the list's enumeration order.
        foreach (DictionaryEntry DE in commands)
          names[i++] = ((Command)DE.Value).Tag;
        return names;
      }
    }

    private CommandsList commands;
  }
}
