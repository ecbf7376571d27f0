package demo;

public class Main {
    public static void main(String[] args) {
        Counter counter = new Counter(3);
        counter.increment();
        counter.increment();
        counter.radius = 1.5;
        System.out.println(counter.describe() + " " + counter.area());
    }
}
