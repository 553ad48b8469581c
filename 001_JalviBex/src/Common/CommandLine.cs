namespace Common
{
  using System;

  public class CommandLine
  {
    public CommandLine(string[] argv)
    {
      m_Args = argv;
    }


    /// <summary>
    /// Case-insensitive, and the first match wins. A bare switch gives "1", "name=value" gives the
    /// text after the first '=', and an absent switch gives null.
    /// </summary>
    public string GetArgument(string name)
    {
      for (int i=0; i<m_Args.Length; ++i)
      {
        // Is the passed string a switch name?
        if (m_Args[i].ToLower() == name.ToLower()) return "1";

        // Is the passed string a switch name and value (with an equal sign '=')
        if (m_Args[i].ToLower().StartsWith(name.ToLower() + "="))
        {
          int equal = m_Args[i].IndexOf('=') + 1;
          if (equal > 0)              
            return m_Args[i].Substring(equal);
        }
      }        
      
      return null;
    }

  	string[] m_Args;
  }
}
