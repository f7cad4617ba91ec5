using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using Xunit;

namespace TELNELIN.Tests.Core.Data;

/// <summary>Deleting a project from Home, through the provisioner AddTelnelinCore registers.</summary>
public sealed class ProjectDeleteHistoryTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-delete-").FullName;

    public void Dispose()
    {
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    [Fact]
    public async Task Deleting_a_project_forgets_its_history()
    {
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(Path.Combine(_root, "data")));
        services.AddTelnelinCore();
        using var provider = services.BuildServiceProvider();

        var paths = provider.GetRequiredService<AppPaths>();
        // The Unity project folder is made inside the scratch data root, so the delete works on a
        // real folder there.
        var project = new AvatarProject
        {
            Name = "Rusk",
            UnityProjectPath = Directory.CreateDirectory(Path.Combine(paths.ProjectsDirectory, "Rusk")).FullName,
        };
        provider.GetRequiredService<IAvatarProjectRepository>().Upsert(project);
        var histories = provider.GetRequiredService<IProjectHistories>();
        // Seeding gives the history an entry, so IsEmpty below shows the delete cleared it rather
        // than it never having had one.
        histories.HistoryOf(project.Id).Seed(project, DateTimeOffset.UtcNow);

        await provider.GetRequiredService<IProjectProvisioner>().DeleteAsync(project.Id);

        // Each lookup resolves the repository again and reads what the delete left behind.
        Assert.Null(provider.GetRequiredService<IAvatarProjectRepository>().Find(project.Id));
        Assert.True(histories.HistoryOf(project.Id).IsEmpty);
    }
}
