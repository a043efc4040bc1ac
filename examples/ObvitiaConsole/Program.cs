using ElleVia.Platforms.Core;

// Obvitia has no Main of its own. This console starts every manager and server, reads typed
// commands (F1, then a command; /quit ends) and stops everything on the way out.
Obvitia.CMD("sa");
Obvitia.CMD("/run");
Obvitia.CMD("xa");
