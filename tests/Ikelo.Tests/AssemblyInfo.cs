// The tests share the program's static settings and the stand-ins' environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
