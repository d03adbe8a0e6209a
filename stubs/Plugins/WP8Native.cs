// Stand-in for the WP8Native plug-in (Windows Phone natives): the game names the namespace and calls nothing in it.
namespace WP8Native
{
}
