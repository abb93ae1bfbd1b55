namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// Requires the installed .NET Framework to be version 4 before an update or enabling web
    /// protection.
    /// </summary>
    class UpdatePrerequisiteStep : PrerequisitesStep
    {
        public UpdatePrerequisiteStep(params string[] args)
            : base(false)
        {
        }

        public override string StepName
        {
            get { return "UpdatePrerequisites"; }
        }
    }
}
