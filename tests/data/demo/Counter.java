package demo;

import java.io.IOException;

public class Counter implements Shape, Runnable {
    public static final long BIG = 123456789012L;
    private int value;
    protected double radius = 2.5;

    public Counter(int start) {
        value = start;
    }

    public void increment() {
        value++;
    }

    public double area() {
        return radius * radius * 3.0;
    }

    public void run() {
        increment();
    }

    public long total(long extra) {
        return BIG + extra + value;
    }

    public int parse(String text) {
        try {
            return Integer.parseInt(text);
        } catch (NumberFormatException e) {
            return -1;
        }
    }

    public void save(String path) throws IOException {
        if (path == null) {
            throw new IOException("no path");
        }
        value = 0;
    }

    public String describe() {
        return "Counter at " + value;
    }
}
