// The rename dialog's steps go through the same states as a job's steps.
global using RenameStepState = Privilix.App.ViewModels.StepState;
