using System.Drawing;
using System.Windows.Forms;
using WelviNo.Launcher.Services;

namespace WelviNo.Launcher;

internal sealed class MainForm : Form
{
    private readonly JoinCoordinator _coordinator;
    private readonly JoinRequest? _request;
    private readonly Label _status = new() { Dock = DockStyle.Top, Height = 48, Padding = new Padding(8), TextAlign = ContentAlignment.MiddleLeft };
    private readonly TextBox _log = new() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
    private readonly Button _joinButton = new() { Text = "Join", AutoSize = true };
    private readonly Button _locateButton = new() { Text = "Locate SonoBus", AutoSize = true };
    private string? _selectedExecutable;

    public MainForm(JoinCoordinator coordinator, FileLogger logger, JoinRequest? request)
    {
        _coordinator = coordinator;
        _request = request;

        Text = "WelviNo Launcher";
        ClientSize = new Size(640, 400);
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(4) };
        buttons.Controls.AddRange(new Control[] { _joinButton, _locateButton });
        Controls.Add(_log);
        Controls.Add(buttons);
        Controls.Add(_status);

        _status.Text = request is null ? "Open a WelviNo join link to join a session." : "Ready to join.";
        _joinButton.Enabled = request is not null;
        _joinButton.Click += async (_, _) => await JoinAsync();
        _locateButton.Click += (_, _) => LocateSonoBus();
        logger.MessageWritten += AppendLog;
        Shown += async (_, _) =>
        {
            if (_request is not null)
            {
                await JoinAsync();
            }
        };
    }

    private void AppendLog(string line)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action<string>(AppendLog), line);
            return;
        }

        _log.AppendText(line + Environment.NewLine);
    }

    private async Task JoinAsync()
    {
        _joinButton.Enabled = false;
        _status.Text = "Joining...";
        var result = await _coordinator.JoinAsync(_request!, this, _selectedExecutable);
        _status.Text = result.Message;
        _joinButton.Enabled = true;
    }

    private void LocateSonoBus()
    {
        using var dialog = new OpenFileDialog { Title = "Locate SonoBus", Filter = "SonoBus (SonoBus.exe)|SonoBus.exe|Programs (*.exe)|*.exe" };
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            _selectedExecutable = dialog.FileName;
            _status.Text = $"SonoBus selected: {_selectedExecutable}";
        }
    }
}
