namespace WebCompanionInstaller.AppCore
{
    /// <summary>
    /// One step of a procedure: Controller.StepExecuter calls Init, Perform and Report in turn.
    /// </summary>
    interface IInstallationStep
    {
        string StepName { get; }

        void Init();

        void Perform();

        void Report();
    }
}
