# make test: builds the program, its tests and the stand-ins under stubs/, then runs the tests.
APP := src/bin/Debug/net48
TESTS := tests/bin/Debug/net48
XUNIT = $(shell dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48

.PHONY: build test

build:
	dotnet build tests/Tests.csproj
	cp $(XUNIT)/* $(TESTS)/
	gcc -shared -fPIC -o $(APP)/libkernel32.so stubs/kernel32/kernel32.c
	gcc -shared -fPIC -o $(APP)/libShell_PwdSM2.so stubs/Shell_PwdSM2/Shell_PwdSM2.c
	cp $(APP)/libkernel32.so $(APP)/libShell_PwdSM2.so $(TESTS)/

test: build
	cd $(TESTS) && xvfb-run -a mono xunit.console.exe Tests.dll
