/*
 * Pipeline stages after Unknown, listed from environment setup through upload.
 */
namespace TELNELIN.Core.Domain;

public enum PipelineStage
{
    Unknown,
    EnvironmentSetup,
    ProjectCreation,
    Import,
    Detection,
    Wiring,
    Preview,
    Upload
}
