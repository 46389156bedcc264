# Builds LightgunMono, its stand-ins and its tests, then runs the tests under Xvfb (for the test screen),
# with the stand-in modem lines preloaded so that SerialPort opens the stand-in gun's pseudo-terminal.
NUGET_PACKAGES ?= $(HOME)/.nuget/packages
TESTS = tests/LightgunMono.Tests/bin/Debug/net48

test:
	dotnet build src/LightgunMono/LightgunMono.csproj
	dotnet build tests/LightgunMono.Tests/LightgunMono.Tests.csproj
	xvfb-run -a -s "-screen 0 1024x768x24" env LD_PRELOAD=$(CURDIR)/$(TESTS)/modemlines.so \
		mono $(NUGET_PACKAGES)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe $(TESTS)/LightgunMono.Tests.dll -noshadow

.PHONY: test
