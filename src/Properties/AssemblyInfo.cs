// Reads the log4net section of the program's configuration file at start.
[assembly: log4net.Config.XmlConfigurator]
