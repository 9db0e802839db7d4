// Project type: callback taking a BubbleSpawner.
public delegate void BubbleSpawnerDelegate(BubbleSpawner spawner);
