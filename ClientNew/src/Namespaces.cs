// Namespaces the client files import that hold no type. An empty declaration is enough for
// their using lines to resolve.
namespace Assets.src.d { }
namespace RALDARO.ClientNew.Gameplay.Effects { }
namespace RALDARO.ClientNew.GameplayData { }
namespace RALDARO.ClientNew.GameplayModels.BossEvent.Screen { }
namespace RALDARO.ClientNew.GameplayModels.Dungeon.Screen { }
namespace RALDARO.ClientNew.GameplayModels.PokeWorld.Screen { }
namespace RALDARO.ClientNew.GameplayScreens.Character.UI { }
namespace RALDARO.ClientNew.Globalization { }
namespace RALDARO.ClientNew.Infrastructure.Assets { }
namespace RALDARO.ClientNew.Infrastructure.Audio { }
namespace RALDARO.ClientNew.Infrastructure.Codec { }
namespace RALDARO.ClientNew.Infrastructure.Compatibility { }
namespace RALDARO.ClientNew.Infrastructure.Graphics { }
namespace RALDARO.ClientNew.Network.Contracts.Client { }
namespace RALDARO.ClientNew.Network.Contracts.Server { }
namespace RALDARO.ClientNew.Network.Message { }
namespace RALDARO.ClientNew.Network.Networking { }
namespace RALDARO.ClientNew.Network.Sessions { }
namespace RALDARO.ClientNew.Presentation.UI { }
