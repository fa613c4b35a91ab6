// Stand-in for the content server (not the real server): see ContentServerApp.
ContentServer.ContentServerApp.Build(args).Run();
