package code;

import java.util.function.IntSupplier;

public class Pick {
    public static int dense(int x) {
        switch (x) {
            case 1: return 10;
            case 2: return 20;
            case 3: return 30;
        }
        return x + 7;
    }

    public static int sparse(int x) {
        switch (x * 2) {
            case 2: return 10;
            case 1000: return 20;
        }
        return x - 7;
    }

    public static IntSupplier later(int x) {
        return () -> x * 3;
    }
}
