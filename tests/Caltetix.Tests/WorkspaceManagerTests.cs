/*
 * Tests for the WorkspaceManager singleton's registry of workspaces. The constructor and Dispose
 * delete the registry file and clear the cached instance by reflection, so the first Instance
 * access in a test builds a fresh manager from whatever registry is on disk. One test writes the
 * registry by hand; the other fills it through AddWorkspace and CurrentWorkspace, then restarts to
 * check what was persisted.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using JallaNix.Workspace.Configuration;
using JallaNix.Workspace.Manager;
using Xunit;

namespace Caltetix.Tests
{
    /// <summary>
    /// WorkspaceManager keeps its registry in logViewConfig.xml in the program's folder (here the test output folder) and is
    /// a singleton: every test class that uses it belongs to this collection, and these tests start it afresh.
    /// </summary>
    [Collection("WorkspaceManager")]
    public class WorkspaceManagerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "caltetix-wsm-" + Guid.NewGuid().ToString("N"));
        private readonly string _registry = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logViewConfig.xml");

        public WorkspaceManagerTests()
        {
            Directory.CreateDirectory(_dir);
            File.Delete(_registry);
            Restart();
        }

        public void Dispose()
        {
            // The registry is cleared and the instance reset after the test as well, so later
            // tests in the collection start from nothing.
            File.Delete(_registry);
            Restart();
            Directory.Delete(_dir, true);
        }

        private static void Restart()
        {
            // Setting the private static _instance to null makes the next Instance access build a
            // new manager; if the field were renamed, GetField would return null and SetValue
            // would throw NullReferenceException.
            typeof(WorkspaceManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private WorkspaceConfig MakeWorkspace(string name)
        {
            string folder = Path.Combine(_dir, name);
            WorkspaceConfig ws = new WorkspaceConfig("", name, "", folder, true);
            ws.saveAsNewConfiguration(folder);
            return ws;
        }

        [Fact]
        public void RegistryNamingTwoWorkspacesListsThemAndRestoresTheCurrentOne()
        {
            MakeWorkspace("Lab");
            MakeWorkspace("Field");
            // Broken is a folder with no saved workspace: the registry still lists its name, but
            // getWorkspace returns null for it.
            Directory.CreateDirectory(Path.Combine(_dir, "Broken"));
            File.WriteAllText(_registry,
                "<configuration><currentWorkspace>Field</currentWorkspace><workspaces>" +
                "<workspace><name>Lab</name><path>" + Path.Combine(_dir, "Lab") + "</path></workspace>" +
                "<workspace><name>Field</name><path>" + Path.Combine(_dir, "Field") + "</path></workspace>" +
                "<workspace><name>Broken</name><path>" + Path.Combine(_dir, "Broken") + "</path></workspace>" +
                "</workspaces></configuration>");

            WorkspaceManager manager = WorkspaceManager.Instance;
            Assert.Equal(new[] { "Lab", "Field", "Broken" }, manager.WorkspaceNames.ToList());
            Assert.Equal("Field", manager.CurrentWorkspace.Name);
            // Same checks that the lookup returns the current workspace object itself, not a
            // second copy loaded from disk.
            Assert.Same(manager.CurrentWorkspace, manager.getWorkspace("Field"));
            Assert.Equal("Lab", manager.getWorkspace("Lab").Name);
            Assert.Null(manager.getWorkspace("Broken"));
            Assert.Null(manager.getWorkspace("Unknown"));
        }

        [Fact]
        public void AddedWorkspacesAndTheCurrentOneAreWrittenToTheRegistry()
        {
            WorkspaceConfig lab = MakeWorkspace("Lab");
            WorkspaceConfig field = MakeWorkspace("Field");
            WorkspaceManager.Instance.AddWorkspace(lab);
            WorkspaceManager.Instance.AddWorkspace(field);
            // No explicit save follows, so AddWorkspace and the CurrentWorkspace setter must each
            // write the registry before the restart below.
            WorkspaceManager.Instance.CurrentWorkspace = lab;

            Restart();
            Assert.Equal(new[] { "Lab", "Field" }, WorkspaceManager.Instance.WorkspaceNames.ToList());
            Assert.Equal("Lab", WorkspaceManager.Instance.CurrentWorkspace.Name);

            // Changing the current workspace on the reloaded manager must also be persisted, as
            // the second restart shows.
            WorkspaceManager.Instance.CurrentWorkspace = WorkspaceManager.Instance.getWorkspace("Field");
            Restart();
            Assert.Equal("Field", WorkspaceManager.Instance.CurrentWorkspace.Name);
        }
    }
}
