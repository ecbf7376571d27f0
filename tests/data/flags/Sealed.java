package flags;

public final class Sealed {
    public static int twice(int x) {
        return x * 2;
    }
}
