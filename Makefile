# Builds the program and the stand-ins in stubs/, runs the tests, starts the program.
PORT ?= /dev/ttyUSB0
STUBS = stubs/libptyserial.so stubs/libUser32.so stubs/libuser32.so
WITH_STUBS = LD_PRELOAD=$(CURDIR)/stubs/libptyserial.so LD_LIBRARY_PATH=$(CURDIR)/stubs
EXE = src/bin/Debug/net48/WF6000_Firmware_Update_Tool.exe

all: $(STUBS)
	dotnet build src

stubs/libptyserial.so: stubs/ptyserial.c
	gcc -shared -fPIC -o $@ $< -ldl

stubs/libUser32.so: stubs/user32.c
	gcc -shared -fPIC -o $@ $< -lX11

stubs/libuser32.so: stubs/libUser32.so
	cp $< $@

test: $(STUBS)
	$(WITH_STUBS) dotnet test tests

start: all
	python3 stubs/module.py $(PORT) & module=$$!; sleep 1; \
	$(WITH_STUBS) mono $(EXE); kill $$module

.PHONY: all test start
