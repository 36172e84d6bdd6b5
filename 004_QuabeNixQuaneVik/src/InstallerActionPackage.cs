/*
 * Models one install step that runs a package file on a remote machine and judges its exit code.
 * The file extension picks a PackageKind, and that kind decides the executable, the argument
 * layout and which exit codes map to which exceptions. Objects are built with defaults, cloned, or
 * loaded from XML, and GetXml writes the fields back out. A RemoteRunner calls Copy to stage the
 * file or its folder, runs CommandText, then calls Verify with the exit code.
 */
namespace QuabeNix.QuaneVik
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using QuabeNix.Foundation;
    using QuabeNix.Runner;

    public sealed class InstallerActionPackage : InstallerAction, IRunnerAction
    {
        private string _fileName;

        public InstallerActionPackage() : base(InstallerActionType.Package)
        {
            this.FileName = "";
            this.Parameters = "";
            // Defaults to 0, 1641 and 3010, so any of these exit codes passes Verify unless the
            // set is changed.
            this.SuccessCodes = new HashSet<int>
            {
                0,
                1641,
                3010,
            };
            this.MsiOperation = MsiOperation.Install;
            this.MsiRestart = MsiRestart.Never;
            this.MsiQuiet = true;
        }

        public InstallerActionPackage(InstallerActionPackage source) : base(source)
        {
            this.FileName = source.FileName;
            this.IncludeDirectory = source.IncludeDirectory;
            this.Parameters = source.Parameters;
            // A new set is built so a clone and its source don't share success codes.
            this.SuccessCodes = new HashSet<int>(source.SuccessCodes);
            this.MsiOperation = source.MsiOperation;
            this.MsiRestart = source.MsiRestart;
            this.MsiQuiet = source.MsiQuiet;
        }

        public InstallerActionPackage(XContainer element) : this()
        {
            this.FileName = element.GetElementValue("FileName");
            this.IncludeDirectory = element.GetElementValue("IncludeDirectory").MakeBool();
            this.Parameters = element.GetElementValue("Parameters");
            // Drops the defaults set by this(), so only codes read from this element remain.
            this.SuccessCodes.Clear();
            this.SuccessCodesText = element.GetElementValue("SuccessCodes");
            // SuccessReturnCode elements are read on top of the comma-separated SuccessCodes text,
            // but GetXml writes only the SuccessCodes form.
            element.Elements("SuccessReturnCode").Select(item => item.Value.MakeInt()).ForEach(item => this.SuccessCodes.Add(item));
            // Each enum and flag falls back to the value already set by this() when the element
            // can't be converted.
            this.MsiOperation = element.GetElementValue("MsiOperation").ToEnum(this.MsiOperation);
            this.MsiRestart = element.GetElementValue("MsiRestart").ToEnum(this.MsiRestart);
            this.MsiQuiet = element.GetElementValue("MsiQuiet").MakeBool(this.MsiQuiet);
        }

        /// <summary>
        /// Used as IRunnerAction.CommandText, so this exact string is what the runner executes.
        /// </summary>
        public string CommandLine => this.CommandLineExecutable + " " + this.CommandLineParameters;

        public string CommandLineExecutable
        {
            get
            {
                switch (this.Kind)
                {
                    case PackageKind.Msi:
                    case PackageKind.Msp:
                        return "msiexec.exe";
                    case PackageKind.Msu:
                        return "wusa.exe";
                    case PackageKind.Cmd:
                        return "cmd.exe";
                    case PackageKind.Vbs:
                        return "cscript.exe";
                    case PackageKind.Ps1:
                        return "powershell.exe";
                    case PackageKind.Reg:
                        return "regedit.exe";
                    default:
                        // Kinds with no host program, such as Exe, run the package itself, quoted
                        // by its file name part only.
                        return "\"{0}\"".FormatWith(this.FileName.TryGetFileName());
                }
            }
        }

        public string CommandLineParameters
        {
            get
            {
                var flagOperation = "";
                // Msp always gets /p, whatever MsiOperation says; for every other kind the
                // operation flag is filled in but only the Msi layout uses it.
                if(this.Kind == PackageKind.Msp)
                {
                    flagOperation = "/p";
                }
                else
                {
                    switch (this.MsiOperation)
                    {
                        case MsiOperation.Install:
                            flagOperation = "/i";
                            break;
                        case MsiOperation.Repair:
                            flagOperation = "/f";
                            break;
                        case MsiOperation.Uninstall:
                            flagOperation = "/x";
                            break;
                    }
                }

                var flagQuiet = "";

                if(this.MsiQuiet)
                {
                    // For example, quiet Msu gives /quiet and quiet Msi gives /q; when MsiQuiet is
                    // false the slot stays empty.
                    flagQuiet = this.Kind == PackageKind.Msu ? "/quiet" : "/q";
                }

                string flagRestart;

                if (this.Kind == PackageKind.Msu)
                {
                    // Msu can only express Never, as /norestart; Always and Prompt leave the slot
                    // empty, which is why the FileName setter downgrades them.
                    flagRestart = this.MsiRestart == MsiRestart.Never ? "/norestart" : "";
                }
                else
                {
                    flagRestart = this.MsiRestart == MsiRestart.Always ? "/forcerestart" : this.MsiRestart == MsiRestart.Never ? "/norestart" : this.MsiRestart == MsiRestart.Prompt ? "/promptrestart" : "";
                }

                var fileName = this.FileName.TryGetFileName();

                switch (this.Kind)
                {
                    case PackageKind.Msi:
                        // For example, with Install, Never, quiet and TryGetFileName returning
                        // app.msi, the result is /i "app.msi" ALLUSERS=1 /q /norestart followed by
                        // a space and Parameters.
                        return "{0} \"{1}\" ALLUSERS=1 {2} {3} {4}".FormatWith(flagOperation, fileName, flagQuiet, flagRestart, this.Parameters);

                    case PackageKind.Msp:
                        return "{0} \"{1}\" {2} {3} {4}".FormatWith(flagOperation, fileName, flagQuiet, flagRestart, this.Parameters);

                    case PackageKind.Msu:
                        return "\"{0}\" {1} {2} {3}".FormatWith(fileName, flagQuiet, flagRestart, this.Parameters);

                    case PackageKind.Cmd:
                        return "/c call \"{0}\" {1}".FormatWith(fileName, this.Parameters);

                    case PackageKind.Vbs:
                        return "//b \"{0}\" {1}".FormatWith(fileName, this.Parameters);

                    case PackageKind.Ps1:
                        return "-NoLogo -NonInteractive -File \"{0}\" {1}".FormatWith(fileName, this.Parameters);

                    case PackageKind.Reg:
                        // Reg ignores Parameters and all flags; only the silent switch and file
                        // are passed.
                        return "/s \"{0}\"".FormatWith(fileName);

                    // Kinds not listed pass Parameters alone, since the executable is the package
                    // itself.
                    default:
                        return this.Parameters;
                }
            }
        }

        public string FileName
        {
            get => this._fileName;

            // Kind is derived from the new value, so the check below sees the kind of the file
            // just assigned.
            set
            {
                this._fileName = value;

                if (this.Kind == PackageKind.Msu)
                {
                    if (this.MsiRestart.IsOneOf(MsiRestart.Always, MsiRestart.Prompt))
                    {
                        // Keeps the stored restart setting within what an Msu command line can
                        // express.
                        this.MsiRestart = MsiRestart.Never;
                    }
                }
            }
        }

        public bool IncludeDirectory { get; set; }

        /// <summary>
        /// Recomputed from the extension on every read, so changing FileName changes the kind at
        /// once.
        /// </summary>
        public PackageKind Kind => GetInstallerKind(this.FileName);

        public MsiOperation MsiOperation { get; set; }

        public bool MsiQuiet { get; set; }

        public MsiRestart MsiRestart { get; set; }

        public string Parameters { get; set; }

        public HashSet<int> SuccessCodes { get; private set; }

        public string SuccessCodesText
        {
            get => string.Join(",", this.SuccessCodes.Select(item => item.ToString()));

            // Empty pieces are skipped, so "0,,3010" or an empty string don't add entries.
            set => this.SuccessCodes.ResetWith(value.MakeString().Split(',').Where(item => item.IsNotEmpty()).Select(item => item.MakeInt()));
        }

        void IRunnerAction.Copy(RemoteRunner target)
        {
            var fileName = this.FileName;

            if (this.IncludeDirectory)
            {
                // Stages the whole folder that holds the file, for packages that need neighbouring
                // files.
                target.AddDirectoryToExec(fileName.TryGetDirectoryName());
            }
            else
            {
                target.AddFileToExec(fileName);
            }
        }

        void IRunnerAction.Verify(RemoteRunner target)
        {
            // A listed code ends verification without error, even a code the checks below would
            // treat as a failure.
            if (this.SuccessCodes.Contains(target.ReturnCode))
            {
                return;
            }

            // Script and exe kinds get one generic exception carrying the code; Msi, Msp, Msu and
            // Reg go on to the code-specific mapping.
            if (this.Kind.IsOneOf(PackageKind.Exe, PackageKind.Cmd, PackageKind.Vbs, PackageKind.Ps1))
            {
                throw new InstallerOtherException(target.Name, target.ReturnCode);
            }

            this.CreateMsiError(target.Name, target.ReturnCode);
        }

        public string Title => "";

        /// <summary>
        /// Verify failures are never ignored by the runner.
        /// </summary>
        bool IRunnerAction.IgnoreError => false;

        string IRunnerAction.CommandText => this.CommandLine;

        public override InstallerAction Copy()
        {
            return new InstallerActionPackage(this);
        }

        private void CreateMsiError(string computerName, int returnCode)
        {
            // The negative code is tested for every kind, not only Msu; exit code 1 counts as
            // "does not apply" only for Msu.
            if((this.Kind == PackageKind.Msu && returnCode == 1) || returnCode == -2145124329)
            {
                throw new MsuUpdateDoesNotApplyException(computerName, this.FileName);
            }

            if (this.Kind == PackageKind.Msu && returnCode == Win32ErrorCodes.ERROR_ACCESS_DENIED)
            {
                throw new MsuUpdateAccessDeniedException(computerName, this.FileName);
            }

            // Returning here means Verify finishes without throwing, so this Msu code is treated
            // as success.
            if (this.Kind == PackageKind.Msu && returnCode == 2359302)
            {
                return;
            }

            // Each listed code raises its own exception; any other code raises MsiOtherException,
            // which also carries the code.
            switch (returnCode)
            {
                case 1602:
                    throw new MsiUserCanceledException(computerName, this.FileName);

                case 1603:
                    throw new MsiUnknownException(computerName, this.FileName);

                case 1605:
                case 1614:
                    throw new MsiApplicationIsUninstalledException(computerName, this.FileName);

                case 1618:
                    throw new MsiInstallationAlreadyInProgressException(computerName, this.FileName);

                case 1619:
                    throw new MsiFileNotFoundException(computerName, this.FileName);

                case 1620:
                    throw new MsiCannotOpenFileException(computerName, this.FileName);

                case 1624:
                    throw new MsiInvalidTransformPathException(computerName, this.FileName);

                case 1632:
                    throw new MsiTempFolderFullException(computerName, this.FileName);

                case 1633:
                    throw new MsiUnsupportedPlatformException(computerName, this.FileName);

                case 1638:
                    throw new MsiAnotherVersionAlreadyInstalledException(computerName, this.FileName);

                case 1639:
                    throw new MsiInvalidCommandLineOptionException(computerName, this.FileName);

                case 1642:
                    throw new MsiProgramBeingPatchedIsNotInstalledException(computerName, this.FileName);

                case 17031:
                    throw new MsiMissingPrerequisiteException(computerName, this.FileName);

                case 1704:
                    throw new MsiInstallationCurrentlySuspendedException(computerName, this.FileName);

                default:
                    throw new MsiOtherException(computerName, returnCode, this.FileName);
            }
        }

        public static PackageKind GetInstallerKind(string fileName)
        {
            // The extension is the only input; the lookup below ignores case, so .MSI and .msi
            // match.
            return InstallerKindLookup.GetValue(fileName.TryGetExtension());
        }

        protected override IEnumerable<XElement> GetXml()
        {
            yield return new XElement("FileName", this.FileName);
            yield return new XElement("IncludeDirectory", this.IncludeDirectory);
            yield return new XElement("MsiOperation", this.MsiOperation);
            yield return new XElement("MsiRestart", this.MsiRestart);
            yield return new XElement("MsiQuiet", this.MsiQuiet);
            yield return new XElement("Parameters", this.Parameters);
            // Written comma-joined, the same form the SuccessCodesText setter parses when the XML
            // is loaded.
            yield return new XElement("SuccessCodes", Types.Join(",", this.SuccessCodes.Select(item => item.ToString())));
        }

        private static readonly Dictionary<string, PackageKind> InstallerKindLookup = new Dictionary<string, PackageKind>(System.StringComparer.OrdinalIgnoreCase)
        {
            {".exe", PackageKind.Exe},
            {".bat", PackageKind.Cmd},
            {".cmd", PackageKind.Cmd},
            {".msi", PackageKind.Msi},
            {".msp", PackageKind.Msp},
            {".msu", PackageKind.Msu},
            {".vbs", PackageKind.Vbs},
            {".ps1", PackageKind.Ps1},
            {".reg", PackageKind.Reg},
        };
    }
}
