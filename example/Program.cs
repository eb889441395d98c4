// Plays the host's part: loads the plug-in, hands it one run, and saves its settings on closing.

using PelteTor.Common;
using PelteTor.DataDef;
using PelteTor.Modules;

if (args.Length < 2)
{
    Console.WriteLine("usage: Example <root> <run.xml> [channel]");
    return 1;
}

mConfig.RootPath = args[0];
int channel = args.Length > 2 ? int.Parse(args[2]) : 0;

CPluginChromDataConvertor plugin = new CPluginChromDataConvertor();
plugin.Init(new ProChromSysCfg(), new ProChromUsrCfg());
Console.WriteLine(plugin.GetName());

ChromDataPackage data = mConfig.XmlRead<ChromDataPackage>(args[1], true);
Console.WriteLine("ChangeData: " + plugin.ChangeData(data, channel).Info);
Console.WriteLine("BeforeUpdateData: " + plugin.BeforeUpdateData(data, channel).Info);
Console.WriteLine("AfterUpdateData: " + plugin.AfterUpdateData(data, channel).Info);
Console.WriteLine("SaveUsrCfg: " + plugin.SaveUsrCfg());
return 0;
