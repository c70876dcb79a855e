// The start: the host's part that Unity plays.
public static class Program {
  public static int Main(string[] args) {
    return 0;
  }
}
