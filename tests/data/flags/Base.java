package flags;

import java.util.List;

public abstract class Base {
    protected volatile int ticks;
    private transient String cache;

    public abstract void draw();

    public native long address();

    public synchronized void tick() {
        ticks++;
    }

    public static <T extends Comparable<T>> T max(List<T> xs) {
        T best = xs.get(0);
        for (T x : xs) {
            if (x.compareTo(best) > 0) {
                best = x;
            }
        }
        return best;
    }

    @Deprecated
    public int old() {
        return 1;
    }
}
