/*
 * An installer action that runs a command through cmd.exe on the target and judges success by the
 * return code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using QuabeNix.Foundation;
using QuabeNix.Runner;

// ReSharper disable CheckNamespace
// ReSharper disable UnusedMember.Global

namespace QuabeNix.QuaneVik {
  public class InstallerActionCommand : InstallerAction, IRunnerAction {
    public InstallerActionCommand() : base(InstallerActionType.Command) {
      Command = "";
      // By default only return code 0 counts as success.
      SuccessCodes = new HashSet<int>();
      SuccessCodes.Add(0);
    }

    public InstallerActionCommand(InstallerActionCommand source) : base(source) {
      Command = source.Command;
      SuccessCodes = new HashSet<int>();
      // The codes are copied by round-tripping them through the text, which gives this copy its
      // own set.
      SuccessCodesText = source.SuccessCodesText;
    }

    public InstallerActionCommand(XContainer element) : this() {
      Command = element.GetElementValue("Command");
      SuccessCodesText = element.GetElementValue("SuccessCodes");
    }

    public string Command { get; set; }
    public string CommandLine { get { return "cmd.exe /c {0}".FormatWith(Command); } }
    public HashSet<int> SuccessCodes { get; private set; }

    public string SuccessCodesText {
      get { return Types.Join(",", SuccessCodes.Select(item => item.ToString())); }
      // Setting parses a comma-separated list, so "0,3010" gives codes 0 and 3010. Each piece goes
      // through MakeInt, so how a blank or non-numeric piece is read depends on MakeInt.
      set { SuccessCodes.ResetWith(value.MakeString().Split(new[] { ',' }).Select(item => item.MakeInt())); }
    }

    public override InstallerAction Copy() {
      return new InstallerActionCommand(this);
    }

    // A command runs on the target as it is: there are no files to copy.
    void IRunnerAction.Copy(RemoteRunner target) { }

    void IRunnerAction.Verify(RemoteRunner target) {
      // Any return code outside the set fails the run with an exception that carries the computer
      // name and the code.
      if (!SuccessCodes.Contains(target.ReturnCode)) throw new InstallerOtherException(target.Name, target.ReturnCode);
    }

    bool IRunnerAction.IgnoreError { get { return false; } }

    string IRunnerAction.CommandText { get { return CommandLine; } }

    protected override IEnumerable<XElement> GetXml() {
      yield return new XElement("Command", Command);
      yield return new XElement("SuccessCodes", SuccessCodesText);
    }
  }
}
