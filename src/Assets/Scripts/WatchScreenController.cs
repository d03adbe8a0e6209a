//Apple Watch screen, opened and closed by the menu
public class WatchScreenController : UtilityScreenController {
}
