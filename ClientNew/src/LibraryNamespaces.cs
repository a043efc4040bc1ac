// Library namespaces the client files import and nothing in ElleVia or ElleVia.Platforms fills.
// A namespace without types is not seen across assemblies, so they are declared where they are imported.
namespace ElleVia.FrameWork { }
namespace ElleVia.Symmetry.View { }
namespace ElleVia.NetCoreServer.Metrics { }
namespace ElleVia.NetCoreServer.TCP { }
namespace ElleVia.NetCoreServer.Transport.Features { }
namespace ElleVia.Utilities { }
namespace ElleVia.Network.Client { }
namespace ElleVia.Platforms.Routing { }
namespace ElleVia.Platforms.RouteRegistration { }
